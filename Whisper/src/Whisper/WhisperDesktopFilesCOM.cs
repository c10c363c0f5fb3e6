/*
 * COM contract the native file transcriber calls back into. It is a flat interop form of iTextSink
 * and iTextProgressSink: segments and tracks arrive as a pointer plus a count, times as long
 * values, and the language id as a uint. iTextSinkInterop_native lists the same methods, in order,
 * as StdCall delegates that take the object pointer first and return an int status.
 */
using ComLight;
using EngineCommon.Audio;
using EngineCommon.Progress;
using System;
using System.Runtime.InteropServices;

using static System.Runtime.InteropServices.UnmanagedType;

namespace Whisper;

/// <summary>
/// Callback receiving a language id and name as wide strings, plus an opaque caller pointer.
/// </summary>
public delegate int pfnSupportedLanguage([MarshalAs (LPWStr)] string id, [MarshalAs (LPWStr)] string name, nint pv);


[ComInterface ("1f9e61c5-8b86-4b5c-915a-d898f6db051c", eMarshalDirection.ToNative)]
public partial interface iTextSinkInterop
	{
	bool shouldCancel ();

	void onNewText (nint segments, int segmentsCount);
	void onAudioInfo (in AudioTrackInterop audioTrack, iFileProgress fileProgress);

	void onSpokenLanguage (uint id, [MarshalAs(LPWStr)] string name);

	[RetValIndex(0)]
	int selectAudioTrack (nint tracks, int tracksCount);

	void onFileBegin (long duration);
	void onWindowBegin (long begin, long end);
	void onWindowEnd (long end);
	}

/// <summary>
/// Native vtable slots of iTextSinkInterop after IUnknown, in TextSinkInteropMarshal's order.
/// </summary>
internal static class iTextSinkInterop_native
	{
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int shouldCancel (IntPtr pThis);
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int onNewText (IntPtr pThis, nint segments, int segmentsCount);
	/// <summary>
	/// The managed iFileProgress parameter appears here as a raw pointer.
	/// </summary>
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int onAudioInfo (IntPtr pThis, in AudioTrackInterop audioTrack, nint fileProgress);
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int onSpokenLanguage (IntPtr pThis, uint id, [MarshalAs (LPWStr)] string name);
	/// <summary>
	/// Because of RetValIndex(0), the out _RetVal comes before tracks and tracksCount in the native
	/// signature.
	/// </summary>
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int selectAudioTrack (IntPtr pThis, out int _RetVal, nint tracks, int tracksCount);
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int onFileBegin (IntPtr pThis, long duration);
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int onWindowBegin (IntPtr pThis, long begin, long end);
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int onWindowEnd (IntPtr pThis, long end);
	}
