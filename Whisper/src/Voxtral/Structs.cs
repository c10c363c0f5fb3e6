using System;
using System.Runtime.InteropServices;
using TensorOps;
#pragma warning disable 649
namespace Voxtral
{
    /// <summary>
    /// Metadata of one transcribed word, read from native memory; times are in TimeSpan ticks like
    /// the other Voxtral timestamps.
    /// </summary>
    public struct WordMetadata
    {
        public readonly float probAverage;
        public readonly float probMin;
        public readonly int countTokens;
        public readonly TimeSpan start;
        public readonly TimeSpan end;
    }

    /// <summary>
    /// Value equality makes it a dictionary key for the preset lookup.
    /// </summary>
    public readonly record struct VoxtralEngineOptions(EmbedsOption embeds, KeyValueCacheFormat cacheAudio, KeyValueCacheFormat cacheLanguage);

    /// <summary>
    /// Passed to iEngineFactory.loadVoxtral.
    /// </summary>
    public struct VoxtralModelOptions
    {
        public EngineCommon.ModelOptions common;
        public VoxtralEngineOptions voxtral;
    }

    /// <summary>
    /// The part of the Voxtral transcription options that does not depend on the audio source.
    /// </summary>
    public struct VoxtralCommonOptions
    {
        public ushort transcriptionDelay;
        public ScriptFilter tokenFilter;
        public VoxtralLatency latency;
        public byte voiceDetectorThreshold;
    }

    /// <summary>
    /// Passed by reference to iVoxtralTranscribe.transcribeFile.
    /// </summary>
    public struct VoxtralFileOptions
    {
        public VoxtralCommonOptions common;
        /// <summary>
        /// Milliseconds.
        /// </summary>
        public ushort maxSilenceInsideSegment;
        public VoxtralFileFlags fileFlags;
    }

    /// <summary>
    /// The engine's description of one chat window, passed by reference to
    /// iVoxtralChatSink.onNewText; no managed code reads its fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GameChatWindowInterop
    {
    }
}
