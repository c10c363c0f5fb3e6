/*
 * Byte enum of audio capture backends, which has a single member.
 */
using static EngineCommon.Audio.AudioCaptureBackend;

namespace EngineCommon.Audio;

public enum AudioCaptureBackend : byte
{
    MediaFoundation,
}
