/*
 * Byte enum choosing among three ways to wait on a queue.
 */
using Cgml;

namespace Cgml;

public enum eQueueWaitTactic : byte
{
    FastSleep,
    SpinWait,
    Sleep,
}
