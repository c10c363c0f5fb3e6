using System;
using System.Text;
using System.Text.RegularExpressions;
using Whisper;
using Whisper.Capture;
using Whisper.ViewModels;
using Xunit;

namespace Speech2Text.Tests;

public class WhisperFileTests
{
	/// <summary>
	/// One paragraph of plain and struck-out words, as a segment writes them for the clipboard.
	/// </summary>
	static string paragraph( iRichTextBuilder builder, params (string text, bool strike)[] words )
	{
		builder.clear();
		using( RichTextParagraph p = builder.openParagraph() )
		{
			foreach( var w in words )
				p.addWord( w.text, new WordFormatting( w.strike ) );
		}
		return builder.result();
	}

	/// <summary>
	/// The clipboard header gives UTF-8 byte offsets, so a multibyte letter moves every offset
	/// after it by its extra bytes.
	/// </summary>
	[Fact]
	public void htmlClipboardHeader()
	{
		string html = paragraph( new HtmlBuilder(), ("Café ", false), ("<déjà>", true) );

		int header( string name ) => int.Parse( Regex.Match( html, name + @":(\d{10})\r\n" ).Groups[ 1 ].Value );
		int bytesBefore( string needle ) => Encoding.UTF8.GetByteCount( html.Substring( 0, html.IndexOf( needle ) ) );
		Assert.StartsWith( "Version:0.9\r\n", html );
		Assert.Equal( bytesBefore( "<html>" ), header( "StartHTML" ) );
		Assert.Equal( bytesBefore( "</html>" ) + "</html>".Length, header( "EndHTML" ) );
		Assert.Equal( bytesBefore( "<!--StartFragment-->" ) + "<!--StartFragment-->".Length, header( "StartFragment" ) );
		Assert.Equal( bytesBefore( "<!--EndFragment-->" ), header( "EndFragment" ) );

		byte[] bytes = Encoding.UTF8.GetBytes( html );
		string fragment = Encoding.UTF8.GetString( bytes, header( "StartFragment" ), header( "EndFragment" ) - header( "StartFragment" ) );
		Assert.StartsWith( "<div style=\"font-family:Calibri;\">Café <s>&lt;déjà&gt;</s></div>\r\n", fragment );
	}

	[Theory]
	[InlineData( "a<b & c>d", "a&lt;b &amp; c&gt;d" )]
	[InlineData( "l1\r\nl2", "l1\r\nl2" )]
	[InlineData( "l1\nl2", "l1\r\nl2" )]
	public void htmlEscapes( string text, string expected )
	{
		var builder = new HtmlBuilder();
		builder.addPlainText( text );
		Assert.Contains( "<div style=\"font-family:Calibri;\">" + expected + "</div>", builder.result() );
	}

	[Theory]
	[InlineData( @"a\b{c}", @"a\\b\{c\}" )]
	[InlineData( "x y", @"x\'20y" )]
	[InlineData( "é€", @"\u233?\u8364?" )]
	[InlineData( "가", @"\u-21504?" )]
	[InlineData( "l1\r\nl2", @"l1\line l2" )]
	public void rtfEscapes( string text, string expected )
	{
		string rtf = paragraph( new RtfBuilder(), (text, false) );
		Assert.Contains( @"\ql " + expected + @"\par", rtf );
	}

	[Fact]
	public void rtfStrikeThrough()
	{
		var builder = new RtfBuilder();
		string rtf = paragraph( builder, ("a", false), ("b", true) );
		string nl = Environment.NewLine;
		Assert.Equal( @"{\rtf1\ansi" + nl + @"\ql a\strike b\strike0 \par" + nl + "}", rtf );
		Assert.Equal( rtf, builder.result() );
	}

	/// <summary>
	/// A paragraph without words is rolled back, so a segment with every word filtered out adds
	/// nothing and the copy is skipped.
	/// </summary>
	[Theory]
	[InlineData( true )]
	[InlineData( false )]
	public void emptyParagraphRolledBack( bool rtf )
	{
		iRichTextBuilder builder = rtf ? new RtfBuilder() : new HtmlBuilder();
		using( builder.openParagraph() ) { }
		Assert.False( builder.anyText );
	}

	[Theory]
	[InlineData( false, null, null, false )]
	[InlineData( true, null, null, true )]
	[InlineData( false, 0.5f, null, true )]
	[InlineData( false, null, 0.25f, true )]
	public void liveTokensFiltersFlags( bool zeroDuration, float? textProbability, float? tokenVad, bool any )
	{
		var f = new LiveTokensFilters( zeroDuration, textProbability, null, null, tokenVad );
		Assert.Equal( any, f.anyEnabledFilter );
		Assert.Equal( (zeroDuration, textProbability, (float?)null, (float?)null, tokenVad),
			(f.zeroDuration, f.textProbability, f.tokenProbability, f.textVad, f.tokenVad) );

		// Values without their flag are dropped, so they never make two filters differ.
		var fromFlags = new LiveTokensFilters( f.filters, textProbability ?? 0.9f, 0.8f, 0.7f, tokenVad ?? 0.6f );
		Assert.True( f.equals( fromFlags ) );
		Assert.False( f.equals( new LiveTokensFilters( !zeroDuration, textProbability, null, null, tokenVad ) ) );
	}

	/// <summary>
	/// Thresholds compare as stored bytes, so values that round to the same 1/256 are equal.
	/// </summary>
	[Theory]
	[InlineData( 0.399f, null, true )]
	[InlineData( 0.41f, null, false )]
	[InlineData( 0.4f, "en", false )]
	public void inputFileEquals( float seek, string? language, bool equal )
	{
		InputFileOptions a = InputFileOptions.defaults();
		InputFileOptions b = InputFileOptions.defaults();
		b.voiceThresholdSeek = seek;
		b.task.language = language;
		Assert.Equal( equal, a.equals( b ) );
		b = InputFileOptions.defaults();
		b.wordFilters = new LiveTokensFilters( false, null, null, null, null );
		Assert.False( a.equals( b ) );
	}

	/// <summary>
	/// Greedy decoding leaves the beam fields unset; the prompt is carried only when there is one.
	/// </summary>
	[Theory]
	[InlineData( false, "  ", null, false )]
	[InlineData( true, "Hello", "Hello", true )]
	public void transcribeMakeOptions( bool beamSearch, string prompt, string? expectedPrompt, bool expectedCarry )
	{
		var model = TranscribeOptionsModel.defaults();
		model.beamSearch = beamSearch;
		model.initialPrompt = prompt;
		model.carryInitialPrompt = true;
		model.temperatures = Array.Empty<float>();
		TranscribeOptions options = model.makeOptions();

		Assert.Equal( new[] { 0.0f }, options.temperatures );
		Assert.Equal( (expectedPrompt, expectedCarry), (options.initialPrompt, options.carryInitialPrompt) );
		DecodingOptions decoding = options.decodingOptions!;
		Assert.Equal( beamSearch ? 4 : null, decoding.beamSize );
		Assert.Equal( beamSearch ? 4.0f : null, decoding.patience );
		Assert.Equal( (16, true), (decoding.bestOf, decoding.unicodeFilter) );
	}
}
