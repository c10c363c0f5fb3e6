using System.Linq;

namespace Whisper.ViewModels;

/// <summary>
/// A language of the model; a null id stands for no language.
/// </summary>
public sealed class LanguageItem
{
	public string? id { get; }

	public string name { get; }

	public LanguageItem( string? id, string name )
	{
		this.id = id;
		this.name = name;
	}

	/// <summary>
	/// The languages of the model, in the order the engine lists them.
	/// </summary>
	public static LanguageItem[] supportedLanguages( iWhisperTranscribe whisper )
		=> whisper.supportedLanguages().Select( l => new LanguageItem( l.id, l.name ) ).ToArray();
}
