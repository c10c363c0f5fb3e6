/*
 * Renders a transcribed segment either as WPF inlines or as rich text for export, word by word
 * when word timestamps are present. A word's metadata decides whether it is struck out, which
 * happens for any status other than Good, and gives a highlight value picked by the eWordHighlight
 * mode. WordDisplayUtils computes this WordFormatting, and both makeText and appendFormatted use
 * it. Segments without word timings fall back to their plain text. Word tooltips are built in one
 * shared static StringBuilder.
 */
using EngineCommon;
using EngineCommon.ViewModels;
using EngineCommon.Views;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Whisper.Views;

namespace Whisper.ViewModels
{
	/// <summary> Per-word formatting for segment presentation </summary>
	internal readonly struct WordFormatting
	{
		/// <summary> probability: [0..1] - draw with specific color; "I don't know" option: -1 </summary>
		public readonly float highlight;
		public readonly bool strike;

		public bool shouldHighlight => highlight >= 0.0f;

		/// <summary>
		/// Highlight -1 makes shouldHighlight false, so no background is drawn.
		/// </summary>
		public WordFormatting( bool strike ) { this.highlight = -1.0f; this.strike = strike; }

		public WordFormatting( bool strike, float prob ) { this.highlight = prob; this.strike = strike; }

		/// <summary>
		/// Scales a byte to [0, 1]: 255 gives 1.0 and 128 gives about 0.502.
		/// </summary>
		public WordFormatting( bool strike, byte prob ) { this.highlight = prob * (1.0f / byte.MaxValue); this.strike = strike; }
	}

	public static class WordDisplayUtils
	{
		//// highlighting

		internal static WordFormatting wordFormat(in WordMetadataPacked meta, eWordHighlight wordHighlight)
		{
			// Any status other than Good is shown struck out, whatever highlight mode is
			// selected.
			bool strike = meta.status != WordStatus.Good;
			// None gives no highlight; every other mode picks one metadata field as the highlight
			// value, and an unknown mode throws.
			switch( wordHighlight ) {
			case eWordHighlight.None:
				return new WordFormatting( strike );
			case eWordHighlight.ProbsText:
				return new WordFormatting( strike, meta.probabilityText );
			case eWordHighlight.ProbsTokens:
				return new WordFormatting( strike, meta.probabilityTokens );
			case eWordHighlight.VoiceText:
				return new WordFormatting( strike, meta.voiceText );
			case eWordHighlight.VoiceTokens:
				return new WordFormatting( strike, meta.voiceTokens );
			default:
				throw new ArgumentOutOfRangeException( nameof( wordHighlight ) );
			}
		}

		/// <summary>
		/// Decorations and background are set only when needed, so otherwise the run keeps its
		/// defaults.
		/// </summary>
		internal static void applyFormatting( Run run, in WordMetadataPacked meta, eWordHighlight wordHighlight )
		{
			var fmt = wordFormat( in meta, wordHighlight );
			if( fmt.strike ) {
				run.TextDecorations = TextDecorations.Strikethrough;
			}
			if( fmt.shouldHighlight ) {
				run.Background = ProbabilityBrushes.brush( fmt.highlight );
			}
		}

		/// <summary>
		/// Clears sb first so the caller can reuse one builder. durationText is multiplied by 10 to
		/// give milliseconds, so 25 prints as 250ms. The voice value is printed once when the text
		/// and token values match. A filter-reason line is added only when status is nonzero.
		/// </summary>
		internal static void printTooltip( StringBuilder sb, string text, in WordMetadataPacked meta, int utfBytes )
		{
			string pluralTextTokens = MiscUtils.pluralString( meta.countTokens, "token" );
			string pluralTextBytes = MiscUtils.pluralString( utfBytes, "byte" );
			ushort durationText = meta.durationText;
			float probText = meta.probabilityText;

			sb.Clear();
			sb.AppendFormat( "\"{0}\" {1}, {2}, {3}ms duration", text, pluralTextTokens, pluralTextBytes, durationText * 10 );
			sb.AppendLine();
			sb.AppendFormat( "Prob {0}", probText );
			if( meta.voiceText != meta.voiceTokens ) {
				sb.AppendFormat(", voice text {0}, voice tokens {1}", ViewUtils.formatPercentage(meta.voiceText), ViewUtils.formatPercentage(meta.voiceTokens) );
			} else {
				sb.AppendFormat(", voice {0}", ViewUtils.formatPercentage(meta.voiceText) );
			}
			if( meta.status == 0 )
				return;
			sb.AppendLine();
			sb.Append( "Filter reason: " );
			Net4Compat.AppendJoin( sb, ", ", LiveCaptureFilters.reasons( meta.status ) );
		}
	}

	/// <summary> A segment of the test transcription, drawn word by word when it has word timestamps </summary>
	public sealed class TranscribedSegment : iTextSegmentVM
	{
		readonly TranscribeSinkVM owner;
		/// <summary>
		/// Kept whole so both the plain-text fallback and the word timings are available when
		/// drawing.
		/// </summary>
		public readonly Segment segment;

		/// <summary> Shared by the word tooltips; segments are drawn on the UI thread only </summary>
		static readonly StringBuilder stringBuilder = new StringBuilder();

		public TranscribedSegment( TranscribeSinkVM owner, in Segment segment )
		{
			this.owner = owner;
			this.segment = segment;
		}

		iSegmentsCollection iTextSegmentVM.owner => owner;

		int iTextSegmentVM.windowIndex => segment.windowIndex;

		public string tooltip => $"{SharedUtils.printPrecise( segment.start )} → {SharedUtils.printPrecise( segment.end )}";

		/// <summary> Filtered-out words are only shown when the prefs ask for them </summary>
		static bool visible( in WordTiming word, SegmentViewPrefs viewPrefs )
			=> word.metadata.status == WordStatus.Good || viewPrefs.showFilteredOut;

		/// <summary>
		/// Rebuilds the collection from scratch; each visible word gets its own Run with formatting
		/// and a tooltip.
		/// </summary>
		void iTextSegmentVM.makeText( InlineCollection coll, SegmentViewPrefs viewPrefs )
		{
			coll.Clear();
			if( segment.words is not iWordTimestamps words )
			{
				coll.Add( new Run( segment.segmentText ) );
				return;
			}
			foreach( WordTiming word in words )
			{
				if( !visible( in word, viewPrefs ) )
					continue;
				Run run = new Run( word.text );
				WordDisplayUtils.applyFormatting( run, in word.metadata, viewPrefs.wordHighlight );
				WordDisplayUtils.printTooltip( stringBuilder, word.text, in word.metadata, Encoding.UTF8.GetByteCount( word.text ) );
				// ToString copies the tooltip out now, because the shared builder is cleared for
				// the next word.
				run.ToolTip = stringBuilder.ToString();
				coll.Add( run );
			}
		}

		void iTextSegmentVM.appendFormatted( iRichTextBuilder rb, SegmentViewPrefs viewPrefs )
		{
			if( segment.words is not iWordTimestamps words )
			{
				rb.addPlainText( segment.segmentText );
				return;
			}
			// The using block closes the paragraph even when adding a word throws.
			using( RichTextParagraph paragraph = rb.openParagraph() )
			{
				foreach( WordTiming word in words )
				{
					if( visible( in word, viewPrefs ) )
						paragraph.addWord( word.text, WordDisplayUtils.wordFormat( in word.metadata, viewPrefs.wordHighlight ) );
				}
			}
		}
	}
}
