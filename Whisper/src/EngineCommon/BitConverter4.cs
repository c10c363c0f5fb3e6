/*
 * Reinterprets the raw bits of 32-bit and 64-bit values as integers or floats, with no numeric
 * conversion, through extension methods; the 32-bit cases overlay fields in one struct and the
 * 64-bit cases use System.BitConverter.
 */
using System.Runtime.InteropServices;

namespace EngineCommon
{
    static class BitConverter4
    {
        /// <summary>
        /// All three fields start at offset 0, so a value written through one field is read back
        /// through another as the same four bytes, e.g. 0x3F800000u reads as 1.0f.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct FloatIntUnion
        {
            [FieldOffset(0)]
            public float fp32;
            [FieldOffset(0)]
            public int i32;
            [FieldOffset(0)]
            public uint u32;
        }
        public static float asFloat(this uint value)
        {
            var union = new FloatIntUnion();
            union.u32 = value;
            return union.fp32;
        }
        public static float asFloat(this int value)
        {
            var union = new FloatIntUnion();
            union.i32 = value;
            return union.fp32;
        }
        public static int asInt(this float value)
        {
            var union = new FloatIntUnion();
            union.fp32 = value;
            return union.i32;
        }
        public static double asDouble(this long value)
        {
            return System.BitConverter.Int64BitsToDouble(value);
        }
        public static long asInt64(this double value)
        {
            return System.BitConverter.DoubleToInt64Bits(value);
        }
    }
}
