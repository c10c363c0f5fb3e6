namespace Whisper;

/// <summary>
/// Order matters: numeric values follow declaration order starting at zero.
/// </summary>
public enum eModelSize : byte
	{
	Tiny,
	Base,
	Small,
	Medium,
	Large,
	Turbo
	}

public enum eTask : byte
	{
	Transcribe,
	Translate
	}

/// <summary>
/// Properties of the loaded model, from <see cref="iWhisperTranscribe.getModelVersion"/>.
/// </summary>
public readonly struct ModelVersion
	{
	/// <summary>
	/// False for English-only models.
	/// </summary>
	[System.Runtime.InteropServices.MarshalAs (System.Runtime.InteropServices.UnmanagedType.U1)]
	public readonly bool multilingual;
	}
