using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;

namespace Whisper.ViewModels;

/// <summary>
/// Builds the Windows clipboard "HTML Format": a header of byte offsets followed by the markup.
/// </summary>
internal class HtmlBuilder : iRichTextBuilderImpl, iRichTextBuilder
	{
	private readonly StringBuilder sb = new StringBuilder();
	private readonly int startHtml;
	private readonly int endHtml;
	private readonly int startFragment;
	private readonly int endFragment;

	public HtmlBuilder()
		{
		int indexOfEnd (string str, string needle) => str.IndexOf (needle) + needle.Length;

		// Measures the offsets by building an empty document once. The header fields are
		// fixed-width with 10 digits, so their lengths never change.
		string initial = produceResult();
		startHtml = initial.IndexOf ("<html>");
		endHtml = indexOfEnd (initial, "</html>");
		startFragment = indexOfEnd (initial, "<!--StartFragment-->");
		endFragment = initial.IndexOf ("<!--EndFragment-->");
		clear();
		}

	public void clear () => sb.Clear();

	public string produceResult()
		{
		string html = sb.ToString();                            // Message content
		// The header offsets count UTF-8 bytes, not chars. For example, "é" adds 2 to EndHTML.
		int cbHtml = Encoding.UTF8.GetByteCount (html);         // UTF-8 count

		// Moves the buffered content aside, because the same builder is reused to wrap it.
		sb.Clear();
		sb.Append ("Version:0.9\r\n");
		sb.AppendFormat ("StartHTML:{0:D10}\r\n", startHtml);
		sb.AppendFormat ("EndHTML:{0:D10}\r\n", endHtml + cbHtml);
		sb.AppendFormat ("StartFragment:{0:D10}\r\n", startFragment);
		sb.AppendFormat ("EndFragment:{0:D10}\r\n", endFragment + cbHtml);

		// NB: If we don't include the HTML markup, DataFormats.Html.GetData() returns null
		sb.Append ("<html>\r\n<body>\r\n<!--StartFragment-->");
		sb.Append (html);
		sb.Append ("<span style=\"background-color:transparent;\"></span>\r\n<!--EndFragment-->\r\n</body>\r\n</html> ");

		return sb.ToString();
		}

	private static void encodeText (StringBuilder sb, string text)
		{
		// NB: only '&', '<', '>' are escaped; newlines are written as <CR><LF>
		foreach (char c in text) {
			switch (c) {
				case '&':
					sb.Append ("&amp;" );
					break;

				case '<':
					sb.Append ("&lt;");
					break;

				case '>':
					sb.Append ("&gt;");
					break;

				case '\r':
					break;

				case '\n':
					sb.Append ("\r\n");
					break;

				default:
					sb.Append (c);
					break;
				}
			}
		}

	public void addPlainText (string text)
		{
		sb.Append ("<div style=\"font-family:Calibri;\">");
		encodeText (sb, text);
		sb.AppendLine ("</div>");
		}

	public RichTextParagraph openParagraph() => new RichTextParagraph (this);

	public string result() => produceResult();

	public bool anyText => sb.Length > 0;

	int iRichTextBuilderImpl.currentLength => sb.Length;

	void iRichTextBuilderImpl.paragraphOpen() => sb.Append ("<div style=\"font-family:Calibri;\">");

	void iRichTextBuilderImpl.paragraphClose() => sb.Append ("</div>\r\n");

	/// <summary>
	/// Rolls back an empty paragraph that was opened.
	/// </summary>
	void iRichTextBuilderImpl.truncateToLength (int cc) => sb.Length = cc;

	void iRichTextBuilderImpl.addWord (string text, WordFormatting wf)
		{
		if (!wf.shouldHighlight && !wf.strike) {
			encodeText (sb, text);
			return;
			}

		if (wf.shouldHighlight) {
			uint colour = Whisper.Views.ColourInterpolator.colour (wf.highlight);
			// Masks out the alpha byte, for example 0xFF80C0FF becomes 0x80C0FF, which prints as
			// #80C0FF.
			colour &= 0x00ffffff;		// HTML ignores alpha (, or at least Word does)
			sb.AppendFormat ("<span style=\"background-color:#{0:X6}\">", colour);
			}

		if (wf.strike)
			sb.Append ("<s>");

		encodeText (sb, text);

		if (wf.strike)
			sb.Append ("</s>");
		if (wf.shouldHighlight)
			sb.Append ("</span>");
		}
	}

/// <summary>Utility struct to post-hoc suppress empty paragraphs</summary>
internal struct RichTextParagraph : IDisposable
	{
	/// <summary>
	/// Opens a paragraph. On Dispose it closes the paragraph, or erases the opening tag if no words
	/// were added.
	/// </summary>
	private readonly iRichTextBuilderImpl builder;
	private readonly int initialLength;
	private bool anyWords;

	public RichTextParagraph (iRichTextBuilderImpl builder)
		{
		this.builder = builder;
		initialLength = builder.currentLength;
		anyWords = false;
		builder.paragraphOpen();
		}

	public void Dispose()
		{
		if (anyWords)
			builder.paragraphClose();
		else
			builder.truncateToLength (initialLength);
		}

	/// <summary>
	/// Flags the paragraph as used, even if the word text is empty.
	/// </summary>
	public void addWord (string text, WordFormatting wf)
		{
		anyWords = true;
		builder.addWord (text, wf);
		}
	}

/// <summary>
/// Builds an RTF document; the colour table is assembled when result() is called and placed before
/// the body.
/// </summary>
internal sealed class RtfBuilder : iRichTextBuilderImpl, iRichTextBuilder
	{
	private readonly StringBuilder sb = new StringBuilder();
	private readonly StringBuilder sbOuter = new StringBuilder();
	private readonly Dictionary<uint, int> colours = new Dictionary<uint, int>();
	private readonly List<uint> coloursTable = new List<uint>();

	public void clear()
		{
		sb.Clear();						// all text, this will definitely be prepended with updated \highlightN key
		sbOuter.Clear();				// colour table, prepended to above
		colours.Clear();				// highlight colour as argb32 -> key in colour table
		coloursTable.Clear();			// unique colours in sequence
		}

	private int addColour (float prob)
		{
		uint colour = Whisper.Views.ColourInterpolator.colour (prob);
		if (colours.TryGetValue (colour, out int key)) return key;

		// Keys start at 1, because index 0 in \colortbl is the default colour written as the
		// leading ";".
		key = colours.Count + 1;
		colours.Add (colour, key);
		coloursTable.Add (colour);
		return key;
		}

	private static void encodeText (StringBuilder sb, string text)
		{
		foreach (char ch in text) {
			if (ch > 127)
				{
				sb.Append ("\\u");		// ? thereafter
				sb.Append ((short) ch);
				sb.Append ("?");
				continue;
				}

			switch (ch) {
				case '\\':				// 0x5C - need this to terminate unicode escape
					sb.Append ("\\\\");
					break;

				case '{':				// 0x7B - \{ in RTF
					sb.Append ("\\{");
					break;

				case '}':				// 0x7D - \} in RTF
					sb.Append ("\\}");
					break;

				case '\r':
					break;

				case '\n':
					sb.Append ("\\line ");
					break;

				case ' ':
					// Spaces are hex-escaped, so a space after a control word is not swallowed as
					// its delimiter.
					sb.Append("\\'20");
					break;

				default:
					sb.Append (ch);
					break;
				}
			}
		}

	public void addPlainText (string text)
		{
		sb.Append ("\\ql ");			// NB mild duplication w/ paragraph open
		encodeText (sb, text);
		sb.AppendLine ("\\par");
		}

	public RichTextParagraph openParagraph() => new RichTextParagraph (this);

	int iRichTextBuilderImpl.currentLength => sb.Length;

	void iRichTextBuilderImpl.paragraphOpen() => sb.Append ("\\ql ");

	void iRichTextBuilderImpl.paragraphClose() => sb.AppendLine ("\\par");

	void iRichTextBuilderImpl.truncateToLength (int cc) => sb.Length = cc;

	void iRichTextBuilderImpl.addWord (string text, WordFormatting wf)
		{
		if (!wf.shouldHighlight && !wf.strike) {
			encodeText (sb, text);
			return;
			}

		if (wf.shouldHighlight) {
			int key = addColour (wf.highlight);
			sb.AppendFormat ("\\highlight{0} ", key);
			}

		if (wf.strike)
			sb.Append ("\\strike ");

		encodeText (sb, text);

		// \highlight0 and \strike0 switch the formatting back off, because no group braces are
		// opened around the word.
		if (wf.shouldHighlight) sb.Append ("\\highlight0 ");
		if (wf.strike) sb.Append ("\\strike0 ");
		}

	public bool anyText => sb.Length > 0;

	public string result ()
		{
		// NB: For now we're just doing the dirty thing and inserting the colour table into the (otherwise) finished results
		sbOuter.Clear();
		sbOuter.AppendLine ("{\\rtf1\\ansi");		// rich text info + ANSI character set (we could include ANSI code-page but unlikely to matter)
		if (coloursTable.Count > 0) {
			sbOuter.AppendLine ("{\\colortbl ;");	// We will start with default text colours, then go to our highlight colours
			foreach (uint colour in coloursTable) {
				// Colours are ARGB32, and alpha is dropped. For example, 0xFF102030 gives red 16,
				// green 32, blue 48.
				byte r = (byte) (colour >> 16);
				byte g = (byte) (colour >>  8);
				byte b = (byte)  colour;
				sbOuter.AppendFormat ("\\red{0}\\green{1}\\blue{2};", r, g, b);
				sbOuter.AppendLine();
				}

			sbOuter.AppendLine ("}");
			}

		sbOuter.Append (sb);
		sbOuter.Append ('}');
		return sbOuter.ToString();
		}
	}
