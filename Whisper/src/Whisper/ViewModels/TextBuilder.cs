/*
 * Rich text builder contracts: a public-facing interface, and an implementation side that adds
 * paragraph open and close, length tracking, truncation and formatted words. Also defines this
 * namespace's word highlight modes.
 */
using System.CodeDom;
using System.ComponentModel;


namespace Whisper.ViewModels;

internal interface iRichTextBuilder
	{
	void clear ();

	void addPlainText (string text);

	RichTextParagraph openParagraph ();

	bool anyText { get; }
	string result ();
	}

interface iRichTextBuilderImpl : iRichTextBuilder
	{
	int currentLength { get; }

	void paragraphOpen ();
	void paragraphClose ();

	void truncateToLength (int cc);

	void addWord (string text, WordFormatting wf);
	}

/// <summary>
/// A different enum from Voxtral's eWordHighlight, offering probability and VAD modes for text or
/// for all tokens.
/// </summary>
public enum eWordHighlight : byte
	{
	[Description ("Disable highlighting")] None = 0,
	[Description ("Text tokens probability")] ProbsText,
	[Description ("All tokens probability")] ProbsTokens,
	[Description ("Text tokens VAD")] VoiceText,
	[Description ("All tokens VAD")] VoiceTokens,
	}
