using System;
using System.Buffers.Binary;
using System.Text;

namespace Whisper {
	/// <summary> Human language specification for transcribition, as an ISO-639-1 (2-letter) ASCII code. </summary>
	public readonly struct LanguageID {
		/// <summary> Assigned to the underlying variable in the constructor.
		/// This is the actual language identifier. The rest of this struct just boxes it ;) </summary>
		private readonly uint val;

		/// <summary> Construct from an ASCII code of at most 4 bytes; null for no language. </summary>
		public unsafe LanguageID(string? id) {
			if (id == null) {
				val = 0; // no-language
				return;
			}
			var enc = Encoding.ASCII;
			// More than 4 ASCII bytes cannot fit the packed uint.
			if (enc.GetByteCount(id) > 4)
				throw new ArgumentOutOfRangeException();
			Span<byte> buf = stackalloc byte[4];
			// Zero-fills the buffer so ids shorter than 4 bytes get trailing zero padding.
			_ = BinaryPrimitives.TryWriteInt32LittleEndian(buf, 0);
			// Lowercase assumed.
			enc.GetBytes(id).AsSpan().CopyTo(buf);
			// Little-endian packing puts the first character in the low byte, e.g. "en" becomes
			// 0x6E65.
			val = BinaryPrimitives.ReadUInt32LittleEndian(buf);
		}

		public override string ToString() {
			if (val == 0)
				return null!;
			// Assumes a little-endian host so byte order matches the constructor's packing.
			var bytes = BitConverter.GetBytes(val);
			int i;
			// Stops at the first zero pad byte; a full 4-byte id has none.
			for (i = 0; i < 4; ++i) {
				if (bytes[i] == 0)
					break;
			}
			return Encoding.ASCII.GetString(bytes, 0, i);
		}
	}
}
