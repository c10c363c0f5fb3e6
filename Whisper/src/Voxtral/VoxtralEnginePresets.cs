using EngineCommon;
using TensorOps;

namespace Voxtral
{
    /// <summary>
    /// Each preset builds a new options object, so a caller can change its copy without touching
    /// the others.
    /// </summary>
    public static class VoxtralEnginePresets
    {
        /// <summary>
        /// Optimize VRAM use, at the expense of poorer transcription accuracy.
        /// </summary>
        public static VoxtralEngineOptions low => new VoxtralEngineOptions(
            EmbedsOption.EmbedsBcmlOnly,
            KeyValueCacheFormat.Int8,
            KeyValueCacheFormat.Int8
        );

        /// <summary>
        /// Balanced VRAM use and transcription accuracy.
        /// </summary>
        public static VoxtralEngineOptions medium => new VoxtralEngineOptions(
            EmbedsOption.EmbedsBcmlSampling,
            KeyValueCacheFormat.Uncompressed,
            KeyValueCacheFormat.Int8
        );

        /// <summary>
        /// Optimize transcription accuracy, at the expense of higher VRAM use.
        /// </summary>
        public static VoxtralEngineOptions high => new VoxtralEngineOptions(
            EmbedsOption.EmbedsUncompressed,
            KeyValueCacheFormat.Uncompressed,
            KeyValueCacheFormat.Uncompressed
        );
    }
}
