/*
 * Byte and flag enumerations for Voxtral options and callbacks, the marshal directions used by its
 * COM interfaces, and live session performance figures. Several of these cross into native calls,
 * so their numeric values matter.
 */
using ComLight;
using System;
using System.ComponentModel;
#pragma warning disable 649
namespace Voxtral
{
    /// <summary>
    /// Starts at 1, so default(EmbedsOption) matches no member.
    /// </summary>
    public enum EmbedsOption : byte
    {
        [Description("Balanced")]
        EmbedsBcmlSampling = 1,
        [Description("Performance")]
        EmbedsBcmlOnly,
        [Description("Quality")]
        EmbedsUncompressed
    }
    /// <summary>
    /// impl marks interfaces implemented natively and used from managed code; callback marks
    /// managed implementations handed to native code.
    /// </summary>
    static class Exports
    {
        internal const eMarshalDirection impl = eMarshalDirection.ToManaged;
        internal const eMarshalDirection callback = eMarshalDirection.ToNative;
    }

    public unsafe struct LiveSessionPerf
    {
        public readonly uint transcribed;
        public readonly uint lost;
        public readonly float latency;
        public readonly float gpuUtilisation;
    }
    public enum SpecialToken : byte
    {
        Unknown = 0,
        Pad,
        Word
    }
    [Flags]
    public enum TextCallbackFlags : uint
    {
        TextTokens = 1 << 0,
        SpecialTokens = 1 << 1,
        ProgressUpdates = 1 << 2,
		FileBegin = 1 << 3,
		Words = 1 << 4,
		Segments = 1 << 5,
    }
    /// <summary>
    /// VoxtralFileOptions.fileFlags
    /// </summary>
    [Flags]
    public enum VoxtralFileFlags : uint
    {
        /// <summary>
        /// Words come with their WordMetadata.
        /// </summary>
        UseWordMetadata = 1 << 0,
    }
    /// <summary>
    /// VoxtralCommonOptions.tokenFilter; only "no filter" is known to managed code.
    /// </summary>
    public enum ScriptFilter : byte
    {
        [Description("None")]
        None = 0,
    }
    /// <summary>
    /// Each description is the value times 20 ms, rounded: 64 × 0.02 s = 1.28 s, shown as 1.3.
    /// </summary>
    public enum VoxtralLatency : ushort
    {
        [Description("Minimal, 0.64 seconds")]
        Minimal = 32,
        [Description("Small, 1.3 seconds")]
        Small = 64,
        [Description("Medium, 2.6 seconds")]
        Medium = 128,
        [Description("Large, 3.8 seconds")]
        Large = 192,
        [Description("Maximum, 5.1 seconds")]
        Maximum = 256
    }
}
