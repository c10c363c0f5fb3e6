using System;

namespace Whisper.Views;

public static partial class LiveCaptureFilters
{
    /// <summary>
    /// Index of a single set bit, looked up by the top five bits of that bit times 0x077CB531.
    /// </summary>
    private static ReadOnlySpan<byte> TrailingZeroCountDeBruijn =>
    [
        0, 1, 28, 2, 29, 14, 24, 3, 30, 22, 20, 15, 25, 17, 4, 8,
        31, 27, 13, 23, 21, 19, 16, 7, 26, 12, 18, 6, 11, 5, 10, 9
    ];
}
