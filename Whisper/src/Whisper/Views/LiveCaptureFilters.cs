/*
 * Turns a WordStatus flag set into readable reasons. The enum's descriptions are indexed by bit
 * position once. reasons then walks the set bits from lowest to highest and yields one description
 * per bit.
 */
using System.Collections.Generic;
using System.Numerics;

namespace Whisper.Views;

public static partial class LiveCaptureFilters
{
    private static readonly string[] s_reasons = listFilterReasons();

    private static string[] listFilterReasons()
    {
        var items = EngineCommon.EnumDescriptions.reflect<WordStatus>();
        // The zero member has no bit, so there is one fewer slot than members; each other member
        // goes to the index of its lowest set bit, so value 4 lands at index 2.
        string[] reasons = new string[items.Length - 1];
        foreach (var kv in items)
        {
            WordStatus status = kv.Key;
            if ((byte)status == 0)
                continue;
            int index = tzcnt((byte)status);
            reasons[index] = kv.Value;
        }
        return reasons;
    }

    public static IEnumerable<string> reasons(WordStatus status)
    {
        uint reasons = (byte)status;
        while (reasons != 0)
        {
            // Each pass takes the lowest set bit and then clears it; for 0b0110 this yields index
            // 1, then 2.
            int idx = tzcnt(reasons);
            reasons = blsr(reasons);
            yield return s_reasons[idx];
        }
    }

    private static int tzcnt(uint value)
    {
        if (value == 0)
            return 32;
        // x & -x isolates the lowest set bit; multiplying by the De Bruijn constant leaves a
        // unique 5-bit value in the top bits, which indexes the table.
        int hash = (((int)value & -(int)value) * 0x077CB531) >>> 27;
        return TrailingZeroCountDeBruijn[hash];
    }

    private static uint blsr(uint i)
    {
        // Clears the lowest set bit: 6 (0b110) becomes 4 (0b100).
        return i & (i - 1);
    }
}
