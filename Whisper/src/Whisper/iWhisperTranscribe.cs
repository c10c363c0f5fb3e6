using ComLight;
using EngineCommon;
using EngineCommon.Audio;
using EngineCommon.Stats;
using System;
using System.Runtime.InteropServices;

namespace Whisper;

/// <summary>
/// A loaded Whisper model, implemented natively. No file gives the engine's IID or method order;
/// both are this project's own.
/// </summary>
[ComInterface ("e7b41f08-3869-4c55-81c5-d156451e7a9f", eMarshalDirection.ToManaged)]
public interface iWhisperTranscribe : IDisposable
	{
	[RetValIndex (0)]
	ModelVersion getModelVersion ();

	/// <summary>
	/// Calls pfn for each language until it returns nonzero; that code comes back as the HRESULT.
	/// </summary>
	void supportedLanguages (pfnSupportedLanguage pfn, nint pv);

	void listCaptureDevices (iCaptureDeviceSink sink);

	/// <summary>
	/// Blocks until the file is done or the sink cancels; transcribeOptions is an
	/// <see cref="OptionsWrite"/> blob.
	/// </summary>
	void transcribeFile (in InputFileOptions options, [MarshalAs (UnmanagedType.LPWStr)] string path, iTextSinkInterop sink, nint transcribeOptions);

	/// <summary>
	/// transcribeOptions is an <see cref="OptionsWrite"/> blob, or 0 for none.
	/// </summary>
	[RetValIndex (0)]
	iGameChatSession gameChatSession (iGameChatSink sink, in sGameChatOptions options, nint transcribeOptions);

	/// <summary>
	/// Blocks for the whole capture session, until the sink cancels.
	/// </summary>
	void captureAudio (in CaptureOptions options, iCaptureSink sink);

	/// <summary>
	/// Returns the file duration in TimeSpan ticks; pfn receives the audio tracks during the call.
	/// </summary>
	[RetValIndex (0)]
	long audioFileInfo ([MarshalAs (UnmanagedType.LPWStr)] string path, pfnAudioTracks pfn, IntPtr pv);

	[RetValIndex (0)]
	iPerformanceStats getPerformanceStats ();
	}

/// <summary>
/// Native vtable slots of iWhisperTranscribe after IUnknown, in the interface's order.
/// </summary>
internal static class iWhisperTranscribe_native
	{
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int getModelVersion (IntPtr pThis, out ModelVersion _RetVal);
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int supportedLanguages (IntPtr pThis, [MarshalAs (UnmanagedType.FunctionPtr)] pfnSupportedLanguage pfn, nint pv);
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int listCaptureDevices (IntPtr pThis, IntPtr sink);
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int transcribeFile (IntPtr pThis, in InputFileOptions options, [MarshalAs (UnmanagedType.LPWStr)] string path, IntPtr sink, nint transcribeOptions);
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int gameChatSession (IntPtr pThis, out IntPtr _RetVal, IntPtr sink, in sGameChatOptions options, nint transcribeOptions);
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int captureAudio (IntPtr pThis, in CaptureOptions options, IntPtr sink);
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int audioFileInfo (IntPtr pThis, out long _RetVal, [MarshalAs (UnmanagedType.LPWStr)] string path, [MarshalAs (UnmanagedType.FunctionPtr)] pfnAudioTracks pfn, IntPtr pv);
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int getPerformanceStats (IntPtr pThis, out IntPtr _RetVal);
	}
