/*
 * Contracts between the transcription engine and its hosts. iCaptureSink is a ComLight interface
 * marshalled in the ToNative direction. Through it the engine checks for cancellation, delivers
 * new text, voice activity bitmaps, latency, GPU use and transcribe times, and fetches the live
 * token filter. iCaptureSink_native mirrors those methods in the same order as StdCall delegates.
 * iTextSink and iTextProgressSink are the managed callbacks for file transcription. Each flag enum
 * gives every member its own bit, so members combine with OR.
 */
using ComLight;
using EngineCommon;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Whisper;

[Flags]
public enum eKeyModifiers : uint
	{
	Alt = 1,
	Control = 2,
	Shift = 4,
	Win = 8
	}

[ComInterface ("29558d49-2032-47e4-b024-e7b5210a7f0d", eMarshalDirection.ToNative)]
public partial interface iCaptureSink
	{
	bool shouldCancel ();

    void onNewText (in LiveCapturePointers pointers);

    void onVoiceActivity (ulong bitmap);

	void latencyInfo (in LatencyInfo info);

	void gpuUtilisation (float percentage);

	void transcribeTime (long ticks);

	/// <summary>
	/// RetValIndex(0) maps the managed return value to the native out parameter, which appears as
	/// out nint _RetVal on the liveFilter delegate.
	/// </summary>
	[RetValIndex(0)]
	Capture.iLiveTokensFilter liveFilter ();
	}

/// <summary>
/// Native vtable slots of iCaptureSink after IUnknown, in CaptureSinkMarshal's order.
/// </summary>
internal static class iCaptureSink_native
	{
	/// <summary>
	/// Every delegate takes the object pointer first, then the managed arguments in order, and
	/// returns an int status code.
	/// </summary>
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int shouldCancel (IntPtr pThis);
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int onNewText (IntPtr pThis, in LiveCapturePointers pointers);
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int onVoiceActivity (IntPtr pThis, ulong bitmap);
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int latencyInfo (IntPtr pThis, in LatencyInfo info);
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int gpuUtilisation (IntPtr pThis, float percentage);
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int transcribeTime (IntPtr pThis, long ticks);
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int liveFilter (IntPtr pThis, out nint _RetVal);
	}

public interface iDictationHotkeyWindow { object window { get; } }
public interface iDictationHotkey
	{
	void handleHotKey ();
	void hotkeyDeviceLost ();
	}

public interface iWindowMessageHook
	{
	nint? windowMessageHook (nint hwnd, int msg, nint wParam, nint lParam);
	}

[Flags]
public enum eTranscribeTactic : byte
	{
	/// <summary>
	/// Each bit stands alone, from 1 up to 0x40, so any combination still fits in the byte.
	/// </summary>
	UseVoiceActivity = 1,
	VadSegments = 2,
	WordFilters = 4,
	WordsUnfiltered = 8,
	SplitLongSegments = 0x10,
	ClearPrompsAcrossSlices = 0x20,
	TemporalFallback = 0x40,
	}

[Flags]
public enum GameChatFlags : byte
	{
	Translate = 1,
	FilterWords = 2,
	DeliverTextOnly = 4
	}

public interface iTextSink
	{
	bool shouldCancel ();

	void onNewText (IReadOnlyList<Segment> segments);

	void onAudioInfo (EngineCommon.Audio.iAudioTrack audioTrack, EngineCommon.Progress.iFileProgress fileProgress);

	void onSpokenLanguage (string id, string name);

	int selectAudioTrack (EngineCommon.Audio.iAudioTrack[] tracks);
	}

public interface iTextProgressSink
	{
	void onFileBegin (TimeSpan duration);
	void onWindowBegin (TimeSpan begin, TimeSpan end);
	void onWindowEnd (TimeSpan end);
	}

/// <summary>
/// Both fields are readonly and no constructor is declared, so a default instance has zero start
/// and zero end.
/// </summary>
public readonly struct ClipSlice
	{
	public readonly TimeSpan start, end;
	}
