/*
 * Declares the COM contracts between managed code and the native Voxtral engine: a transcriber the
 * engine implements, and sinks the managed side implements to receive words, tokens, segment
 * edges, progress and chat text. Each COM interface has a matching _native class of stdcall
 * delegates, where the object pointer comes first and every delegate returns int. Two of the three
 * sinks also have a managed twin that uses spans, TimeSpan and arrays in place of raw pointers,
 * counts and longs. A file transcription passes options and an iTextSinkInterop2 to
 * transcribeFile.
 */
using ComLight;
using EngineCommon.Audio;
using EngineCommon.Progress;
using System;
using System.Runtime.InteropServices;
#pragma warning disable 649
namespace Voxtral
{
    /// <summary>
    /// Live capture callbacks, implemented in managed code; word and textToken receive UTF-8 bytes
    /// as a pointer rsi and a byte count cb.
    /// </summary>
    [ComInterface("0c2819a3-29e6-4120-ab8f-2e457843477b", Exports.callback)]
    public unsafe interface iCaptureSinkInterop
    {
        bool shouldCancel();
        void word(IntPtr rsi, int cb, in WordMetadata meta);
        /// <summary>
        /// validUtf8 is marshalled as a single byte, not the default four-byte Win32 BOOL, so both
        /// sides agree on its size.
        /// </summary>
        void textToken(IntPtr rsi, int cb, float prob,
            [MarshalAs(UnmanagedType.U1)] bool validUtf8);
        void onVoiceActivity(ulong bitmap);
        void performanceInfo(in LiveSessionPerf lsp);
    }
    /// <summary>
    /// Native signatures for iCaptureSinkInterop, with the object pointer ahead of each method's
    /// own parameters.
    /// </summary>
    internal static class iCaptureSinkInterop_native
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int shouldCancel(IntPtr pThis);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int word(IntPtr pThis, IntPtr rsi, int cb, in WordMetadata meta);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int textToken(IntPtr pThis, IntPtr rsi, int cb, float prob,
            [MarshalAs(UnmanagedType.U1)] bool validUtf8);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int onVoiceActivity(IntPtr pThis, ulong bitmap);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int performanceInfo(IntPtr pThis, in LiveSessionPerf lsp);
    }
    /// <summary>
    /// Managed twin of iCaptureSinkInterop: spans replace pointer and byte count, and shouldCancel
    /// becomes a property.
    /// </summary>
    public unsafe interface iCaptureSink
    {
        bool shouldCancel { get; }
		void word(ReadOnlySpan<byte> utf8, in WordMetadata meta);
        void textToken(ReadOnlySpan<byte> utf8, float prob, bool validUtf8);
        void onVoiceActivity(ulong bitmap);
		void performanceInfo(in LiveSessionPerf lsp);
	}

    /// <summary>
    /// Managed-implemented callbacks for file transcription, covering audio track choice, file
    /// start, progress, segment edges and per-word and per-token output tagged with a uint sn.
    /// </summary>
    [ComInterface("64f0ac81-8a98-43e9-ac09-8bd8b5dc42ae", Exports.callback)]
    public unsafe interface iTextSinkInterop2
    {
		bool shouldCancel();
        /// <summary>
        /// RetValIndex(0) moves the flags into the first out parameter after pThis, as
        /// getCallbackFlags in the native class shows.
        /// </summary>
        [RetValIndex(0)] TextCallbackFlags getCallbackFlags();
        void word(UInt32 sn, IntPtr rsi, int cb, in WordMetadata meta);
		/// <summary>
		/// begin is a one-byte bool; timestamp is a raw long here and a TimeSpan in iTextSink.
		/// </summary>
		void segmentEdge([MarshalAs(UnmanagedType.U1)] bool begin, long timestamp);
        void textToken(UInt32 sn, IntPtr rsi, int cb, float prob,
            [MarshalAs(UnmanagedType.U1)] bool validUtf8);
        void specialToken(UInt32 sn, SpecialToken known, float prob, ushort raw);
        /// <summary>
        /// Returns the chosen index; the native form puts out int _RetVal before tracks and
        /// tracksCount.
        /// </summary>
        [RetValIndex(0)] int selectAudioTrack(IntPtr tracks, int tracksCount);
        /// <summary>
        /// fileProgress arrives as an interface here but as an IntPtr in the native delegate.
        /// </summary>
        void onAudioInfo(in EngineCommon.Audio.AudioTrackInterop audioTrack, iFileProgress fileProgress);
		/// <summary>
		/// These three take raw longs; iTextSink receives TimeSpan values for the same calls.
		/// </summary>
		void onFileBegin(long duration);
        void progressAudio(long completed);
        void progressLanguage(long completed);
    }
    internal static class iTextSinkInterop2_native
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int shouldCancel(IntPtr pThis);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int getCallbackFlags(IntPtr pThis, out TextCallbackFlags _RetVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int word(IntPtr pThis, UInt32 sn, IntPtr rsi, int cb, in WordMetadata meta);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int segmentEdge(IntPtr pThis, [MarshalAs(UnmanagedType.U1)] bool begin, long timestamp);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int textToken(IntPtr pThis, UInt32 sn, IntPtr rsi, int cb, float prob,
            [MarshalAs(UnmanagedType.U1)] bool validUtf8);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int specialToken(IntPtr pThis, UInt32 sn, SpecialToken known, float prob, ushort raw);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int selectAudioTrack(IntPtr pThis, out int _RetVal, IntPtr tracks, int tracksCount);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int onAudioInfo(IntPtr pThis, in EngineCommon.Audio.AudioTrackInterop audioTrack, IntPtr fileProgress);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int onFileBegin(IntPtr pThis, long duration);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int progressAudio(IntPtr pThis, long completed);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int progressLanguage(IntPtr pThis, long completed);
    }
    /// <summary>
    /// Managed twin of iTextSinkInterop2: spans for bytes, TimeSpan for long times, iAudioTrack
    /// objects in place of raw track pointers, and callbackFlags as a property.
    /// </summary>
    public unsafe interface iTextSink
    {
        bool shouldCancel { get; }
		void word(UInt32 sn, ReadOnlySpan<byte> utf8, in WordMetadata meta);
		void segmentEdge(bool begin, TimeSpan timestamp);
        void textToken(UInt32 sn, ReadOnlySpan<byte> utf8, float prob, bool validUtf8);
        void specialToken(UInt32 sn, SpecialToken known, float prob, ushort raw);
		TextCallbackFlags callbackFlags { get; }
		void onAudioInfo(iAudioTrack audioTrack, iFileProgress fileProgress);
        /// <summary>
        /// The array replaces the track pointer and count; the int returned is the selection.
        /// </summary>
        int selectAudioTrack(iAudioTrack[] tracks);
		void onFileBegin(TimeSpan duration);
        void progressAudio(TimeSpan completed);
        void progressLanguage(TimeSpan completed);
    }

    /// <summary>
    /// A loaded Voxtral model, implemented natively.
    /// </summary>
    [ComInterface("1091f530-26d6-474c-a465-29a5b7f07fbf", Exports.impl)]
    public interface iVoxtralTranscribe : IDisposable
    {
        /// <summary>
        /// Blocks until the file is done or the sink cancels.
        /// </summary>
        void transcribeFile(ref VoxtralFileOptions options, iTextSinkInterop2 sink,
            [MarshalAs(UnmanagedType.LPWStr)] string path);
        /// <summary>
        /// Returns the file duration in TimeSpan ticks; pfn receives the audio tracks during the call.
        /// </summary>
        [RetValIndex(0)] long audioFileInfo([MarshalAs(UnmanagedType.LPWStr)] string path, pfnAudioTracks pfn, IntPtr pv);
        /// <summary>
        /// The native delegate returns the stats object as out IntPtr.
        /// </summary>
        [RetValIndex(0)] EngineCommon.Stats.iPerformanceStats getPerformanceStats();
    }
    /// <summary>
    /// Native signatures for iVoxtralTranscribe; path crosses as a null-terminated UTF-16 string
    /// and options by reference, so the engine is able to write back to them.
    /// </summary>
    internal static class iVoxtralTranscribe_native
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int transcribeFile(IntPtr pThis, ref VoxtralFileOptions options, IntPtr sink,
            [MarshalAs(UnmanagedType.LPWStr)] string path);

        /// <summary>
        /// pfn crosses as a raw function pointer of the pfnAudioTracks shape.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int audioFileInfo(IntPtr pThis, out long _RetVal, [MarshalAs(UnmanagedType.LPWStr)] string path,
            [MarshalAs(UnmanagedType.FunctionPtr)] pfnAudioTracks pfn, IntPtr pv);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int getPerformanceStats(IntPtr pThis, out IntPtr _RetVal);
    }

    /// <summary>
    /// Voice chat sink, implemented in managed code and called by the engine.
    /// </summary>
    [ComInterface("cd7286a2-4f2f-4c9e-a018-bd507abb0cc2", Exports.callback)]
    public interface iVoxtralChatSink
    {
        /// <summary>
        /// Both string parameters of this interface are marshalled as null-terminated UTF-16.
        /// </summary>
        void stateChanged(EngineCommon.eGameChatState newState, [MarshalAs(UnmanagedType.LPWStr)] string why);
        void onNewText(in GameChatWindowInterop metadata, [MarshalAs(UnmanagedType.LPWStr)] string text);
        void onNewToken();
    }
    /// <summary>
    /// Native signatures for the chat sink, the object pointer first.
    /// </summary>
    internal static class iVoxtralChatSink_native
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int stateChanged(IntPtr pThis, EngineCommon.eGameChatState newState, [MarshalAs(UnmanagedType.LPWStr)] string why);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int onNewText(IntPtr pThis, in GameChatWindowInterop metadata, [MarshalAs(UnmanagedType.LPWStr)] string text);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int onNewToken(IntPtr pThis);
    }
}
