using ComLight;
using EngineCommon;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Whisper.Options;

[ComInterface ("017ad644-840e-40af-a3ef-59308e984647", eMarshalDirection.forward)]
public partial interface iDebugOptions : IDisposable
	{
	/// <summary>
	/// Options interface implemented natively; strings are marshalled as UTF-16.
	/// </summary>
	void setLoggingFlags (eDebugLoggingFlags flags);

    void saveLiveAudio ([MarshalAs (UnmanagedType.LPWStr)] string completeAudio, [MarshalAs (UnmanagedType.LPWStr)] string folderWindowDumps, bool keepSilence);

	void saveLiveWindows (
	[MarshalAs (UnmanagedType.LPWStr)] string path);
	}
