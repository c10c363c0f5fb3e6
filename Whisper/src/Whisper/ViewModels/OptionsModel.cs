using Microsoft.Win32;

namespace Whisper.ViewModels;

/// <summary>
/// Options of a file transcription: those of the transcribe call, and those of the audio file.
/// </summary>
public sealed class OptionsModel
{
	public TranscribeOptions transcribe { get; }

	public InputFileOptions file { get; }

	internal OptionsModel( in TranscribeOptionsModel transcribe, in InputFileOptions file )
	{
		this.transcribe = transcribe.makeOptions();
		this.file = file;
	}

	/// <summary>
	/// The options saved by the options popup, with defaults for whatever is missing.
	/// </summary>
	public static OptionsModel load( RegistryKey appKey )
	{
		var transcribe = TranscribeOptionsModel.defaults();
		transcribe.load( appKey );
		var file = FileOptionsModel.load( appKey );
		return new OptionsModel( in transcribe, in file );
	}
}
