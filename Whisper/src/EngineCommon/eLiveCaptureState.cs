/*
 * Byte enum of live capture states, with Empty as the zero default.
 */
using ComLight;
using EngineCommon;

namespace EngineCommon;

public enum eLiveCaptureState : byte
{
    Empty = 0,
    Idle = 1,
    Capture = 2,
}
