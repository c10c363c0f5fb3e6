/*
 * Declares a natively implemented debug options interface, marshalled only from native to managed,
 * and the stdcall delegates through which its vtable slots are called.
 */
using ComLight;
using EngineCommon;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Whisper.Options;

[ComInterface ("017ad644-840e-40af-a3ef-59308e984647", eMarshalDirection.ToManaged)]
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

/// <summary>
/// Native vtable slots of iDebugOptions after IUnknown, in iDebugOptions_proxy's order.
/// </summary>
internal static class iDebugOptions_native
	{
	/// <summary>
	/// Each delegate returns the HRESULT as an int and takes the native this pointer first.
	/// </summary>
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int setLoggingFlags (IntPtr pThis, eDebugLoggingFlags flags);
	/// <summary>
	/// The bool is marshalled as one byte, U1, so the native side must declare it as a one-byte
	/// type.
	/// </summary>
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int saveLiveAudio (IntPtr pThis, [MarshalAs (UnmanagedType.LPWStr)] string completeAudio, [MarshalAs (UnmanagedType.LPWStr)] string folderWindowDumps, [MarshalAs (UnmanagedType.U1)] bool keepSilence);
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int saveLiveWindows (IntPtr pThis, [MarshalAs (UnmanagedType.LPWStr)] string path);
	}
