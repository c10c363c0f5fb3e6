using System;
using System.Buffers.Binary;
using System.Text;

namespace EngineCommon
{
    public static class WhisperUtils
    {
        // Language ids can be 0 (none) or a series of 1 to 4 octets, in defined order.
        // A language id of 0x00666332 is “2cf\0”.
        // The id is always stored in little-endian, as "2cf\0".
        public static string? languageId(uint packed)
        {
            if(packed == 0)
                return null;

            // Little-endian puts the first character in the low byte, and trailing zero bytes are
            // trimmed, so a code shorter than 4 characters loses its padding.
            Span<byte> bytes = stackalloc byte[4];
            BinaryPrimitives.WriteUInt32LittleEndian(bytes, packed);
            bytes = Net4Compat.TrimEnd(bytes, 0);
            return Net4Compat.GetString(Encoding.ASCII, bytes);
        }

        public static uint languageId(string? id)
        {
            if(string.IsNullOrEmpty(id))
                return 0;

            var encoding = Encoding.ASCII;
            // More than 4 ASCII bytes cannot fit in the uint; shorter ids leave the upper bytes 0,
            // matching what the other overload trims.
            if(encoding.GetByteCount(id) > 4)
                throw new ArgumentOutOfRangeException();
            Span<byte> bytes = stackalloc byte[4];
            Net4Compat.GetBytes(encoding, id, bytes);
            return BinaryPrimitives.ReadUInt32LittleEndian(bytes);
        }
    }
}
