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
/// Transcribed chat text in native memory, laid out like <see cref="LiveCapturePointers"/>;
/// valid only during <see cref="iGameChatSink.onNewText"/>.
/// </summary>
public unsafe struct GameChatPointers
	{
	internal nint textBlob;
	internal nint wordIndex;
	internal nint words;
	internal nint segments;
	internal int textBlobLength;
	internal int wordIndexLength;
	internal int wordsLength;
	internal int segmentsLength;

	/// <summary> Convert pointers back to unpacked spans; lengths are element counts </summary>
	public static implicit operator LiveCaptureSpans (in GameChatPointers gcp) =>
		new LiveCaptureSpans (
			new ReadOnlySpan<byte> ((void*)gcp.textBlob, gcp.textBlobLength),
			new ReadOnlySpan<int> ((void*)gcp.wordIndex, gcp.wordIndexLength),
			new ReadOnlySpan<WordMetadata> ((void*)gcp.words, gcp.wordsLength),
			new ReadOnlySpan<SegmentMetadata> ((void*)gcp.segments, gcp.segmentsLength));
	}
