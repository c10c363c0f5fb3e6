/*
 * Decodes variable-length big-endian unsigned integers from a stream: the leading bits of the
 * first byte give the total length, and its other bits are the value's top bits. decode tests
 * fixed prefixes for one to five bytes, decodeLong uses the leading-zero count for one to eight
 * bytes, and both let readTail fill a zeroed buffer.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Numerics;

namespace Cgml
{
	internal static partial class MultiByte
	{
		public static uint decode(Stream stream)
		{
			int b1 = stream.ReadByte();
			if (b1 < 0) throw new EndOfStreamException();
			if ((b1 & 0x80) != 0) return checked((uint)(b1 & 0x7f));
			if ((b1 & 0xc0) == 0x40)
			{
				int b2 = stream.ReadByte();
				if (b2 < 0) throw new EndOfStreamException();
				return checked((uint)((b1 & 0x3f) << 8 | b2));
			}
			var arr = new byte[4];
			if ((b1 & 0xe0) == 0x20)
			{
				readTail(stream, arr, 2);
				arr[1] = checked((byte)(b1 & 0x1f));
				return BinaryPrimitives.ReadUInt32BigEndian(arr);
			}
			if ((b1 & 0xf0) == 0x10)
			{
				readTail(stream, arr, 1);
				arr[0] = checked((byte)(b1 & 0x0f));
				return BinaryPrimitives.ReadUInt32BigEndian(arr);
			}
			if (b1 == 8)
			{
				Net4Compat.ReadExactly(stream, arr);
				return BinaryPrimitives.ReadUInt32BigEndian(arr);
			}
			throw new ArgumentOutOfRangeException();
		}
		public static long decodeLong(Stream stream)
		{
			int b1 = stream.ReadByte();
			if (b1 < 0) throw new EndOfStreamException();
			if (b1 == 0) throw new ArgumentOutOfRangeException();
			// Subtracting 23 turns the 32-bit leading-zero count into the byte length. For
			// example, b1 0x20 has 26 leading zeros, so lzc is 3, readTail fills arr[6..7], and
			// mask 0x20 clears the marker bit before the byte goes into arr[5].
			int lzc = checked(MultiByte.LeadingZeroCount((uint)b1) - 23);
			var arr = new byte[8];
			readTail(stream, arr, checked(8 - lzc + 1));
			int mask = 0x80 >> checked(lzc - 1);
			checked
			{
				arr[8 - lzc] = (byte)(b1 & ~mask);
				return (long)BinaryPrimitives.ReadUInt64BigEndian(arr);
			}
		}
		private static int LeadingZeroCount(uint value)
			=> 31 ^ Log2SoftwareFallback(value);

		private static int Log2SoftwareFallback(uint value)
		{
			value |= (value >> 1);
			value |= (value >> 2);
			value |= (value >> 4);
			value |= (value >> 8);
			value |= (value >> 16);

			return Log2DeBruijn[unchecked((int)((value * 0x07C4ACDDu) >> 27))];
		}

		/// <summary>
		/// Fills arr from offset to its end, looping because Stream.Read may return fewer bytes
		/// than requested.
		/// </summary>
		private static void readTail(Stream stream, byte[] arr, int offset)
		{
			int count = checked(arr.Length - offset);
			while (count > 0)
			{
				int rc = stream.Read(arr, offset, count);
				if (rc <= 0) throw new EndOfStreamException();
				offset = checked(offset + rc);
				count = checked(count - rc);
			}
		}
	}
}
