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
