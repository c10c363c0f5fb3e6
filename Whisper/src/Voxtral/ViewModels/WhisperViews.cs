/*
 * Turns a word's metadata into display form. wordFormat picks which probability drives the
 * highlight, using -1 to mean none, and applyFormatting paints a Run's background from that value.
 * printTooltip writes the tooltip text into a caller-supplied builder. A highlight mode outside
 * the three known ones throws ArgumentOutOfRangeException.
 */
using System;
using EngineCommon.ViewModels;
using Whisper.Views;

namespace Voxtral.ViewModels;

// Word display state: rendering property only, detail lives in the tooltip
readonly struct WordFormatting
{
	public readonly float highlight;

	/// <summary>
	/// Any negative value, such as the -1 set for eWordHighlight.None, means no highlight. A
	/// probability of exactly zero is still highlighted.
	/// </summary>
	public bool shouldHighlight => highlight >= 0;

	// Construction
	public WordFormatting( float prob ) { highlight = prob; }
}

// Word display utilities for portable code
static class WordDisplayUtils
{
	// Common code for word highlighting
	public static WordFormatting wordFormat( in WordMetadata meta, TextViewPrefs viewPrefs )
	{
		float prob;
		switch( viewPrefs.wordHighlight )
		{
		case eWordHighlight.None:
			prob = -1;
			break;
		case eWordHighlight.ProbAverage:
			prob = meta.probAverage;
			break;
		case eWordHighlight.ProbMinimum:
			prob = meta.probMin;
			break;
		default:
			throw new ArgumentOutOfRangeException( nameof( viewPrefs ) );
		}

		return new WordFormatting( prob );
	}

	public static void applyFormatting( System.Windows.Documents.Run run, in WordMetadata meta, TextViewPrefs viewPrefs )
	{
		var formatting = wordFormat( meta, viewPrefs );
		// Without a highlight the run keeps whatever Background it already had.
		if( formatting.shouldHighlight )
			run.Background = ProbabilityBrushes.brush( formatting.highlight );
	}

	// Compose the multi-line tooltip body: text, counts, probability, timestamps
	public static void printTooltip( System.Text.StringBuilder sb, string text, in WordMetadata meta, int utfBytes, bool timestamps )
	{
		// Values at or beyond the ends print as 0% or 100%. Values in between use two decimals, so
		// 0.12345 shows as about 12.35 percent in the current culture's format.
		static void printProb( System.Text.StringBuilder c, float val )
		{
			if( val <= 0 ) {
				c.Append( "0%" );
				return;
			}
			if( val >= 1 ) {
				c.Append( "100%" );
				return;
			}
			c.AppendFormat( "{0:P2}", val );
		}
		var tokenPlural = EngineCommon.MiscUtils.pluralString( meta.countTokens, "token" );
		var utfPlural = EngineCommon.MiscUtils.pluralString( utfBytes, "utf-8 byte" );
		// Clearing first lets a caller reuse one builder across tooltips.
		sb.Clear();
		sb.AppendFormat( "\"{0}\" {1}, {2}", text, tokenPlural, utfPlural );

		sb.AppendLine();
		sb.Append( "Probability " );
		printProb( sb, meta.probAverage );
		// The minimum is shown only when it differs from the average, giving a line such as
		// "Probability X avg, Y min".
		if( meta.probMin != meta.probAverage )
		{
			sb.Append( " avg, " );
			printProb( sb, meta.probMin );
			sb.Append( " min" );
		}

		if( !timestamps )
			return;

		sb.AppendLine();
		sb.Append( EngineCommon.SharedUtils.printPrecise( meta.start ) );
		sb.Append( " → " );
		sb.Append( EngineCommon.SharedUtils.printPrecise( meta.end ) );
	}
}
