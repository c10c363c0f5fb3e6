using ComLight;
using EngineCommon;
using System;
using System.Runtime.InteropServices;
using Whisper.Capture;

namespace Whisper;

/// <summary>
/// Receives a game chat session's state and text; implemented in managed code, called by the engine.
/// </summary>
[ComInterface ("0f8b119a-c63e-49ad-8086-b2f910b32976", eMarshalDirection.ToNative)]
public interface iGameChatSink
	{
	void stateChanged (eGameChatState newState, string why);

	void onNewText (in GameChatPointers pointers);
	}

/// <summary>
/// Native vtable slots of iGameChatSink after IUnknown, in GameChatSinkMarshal's order.
/// </summary>
internal static class iGameChatSink_native
	{
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int stateChanged (IntPtr pThis, eGameChatState newState, [MarshalAs (UnmanagedType.LPWStr)] string why);
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int onNewText (IntPtr pThis, in GameChatPointers pointers);
	}

/// <summary>
/// Transcribed chat text in native memory, the same record as <see cref="LiveCapturePointers"/>;
/// valid only during <see cref="iGameChatSink.onNewText"/>.
/// </summary>
public struct GameChatPointers
	{
	internal LiveCapturePointers pointers;

	/// <summary> Convert pointers back to unpacked spans </summary>
	public static implicit operator LiveCaptureSpans (in GameChatPointers gcp) => gcp.pointers;
	}
