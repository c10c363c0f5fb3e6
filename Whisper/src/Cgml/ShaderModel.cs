/*
 * Holds a shader model version in one byte, with the major version in the high nibble, the minor
 * in the low nibble, and zero as the empty value. Constructors reject majors outside 5..7 and
 * minors above 15. Equality, hashing and ordering all compare the packed byte, so versions sort by
 * major and then minor, and empty sorts below every valid version.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Cgml
{
	public readonly struct ShaderModel: IEquatable<ShaderModel>, IComparable<ShaderModel>
	{
		public readonly byte packed;
		/// <summary>
		/// Example: major 6, minor 5 packs to 0x65.
		/// </summary>
		public ShaderModel(byte major, byte minor = 0)
		{
			if (major<5 || major>7) throw new ArgumentOutOfRangeException();
			if (minor > 15) throw new ArgumentOutOfRangeException();
			int m = major << 4;
			m |= minor;
			packed = (byte)m;
		}
		public byte major {
			get => checked((byte)(packed >> 4));
		}
		public byte minor {
			get => (byte)(packed & 0xf); // Only low 4 bits matter.
		}
		// @packed raw shader model: the upper 4 bits store the major version, the lower 4 bits the minor one.
		// Accepted values are 0x50..0x7f, ranging from 5.0 to 7.15; the `empty` marker is 0x00.
		public ShaderModel(byte packed)
		{
			if (packed < minPackedValue || packed > maxPackedValue)
				throw new ArgumentOutOfRangeException();
			this.packed = packed;
		}
		public static explicit operator byte(ShaderModel sm)
			=> sm.packed;
		/// <summary>
		/// Zero maps to empty instead of throwing, so casting empty to byte and back yields empty
		/// again.
		/// </summary>
		public static explicit operator ShaderModel(byte packed)
			=> packed == 0 ? new ShaderModel() : new ShaderModel(packed);
		public static bool inRange(int sm)
			=> sm >= minPackedValue && sm <= maxPackedValue;

		public static ShaderModel basic => new ShaderModel(minPackedValue);
		public static ShaderModel empty => new ShaderModel(/*default value*/);
		public static ShaderModel maximum => new ShaderModel(maxPackedValue);
		/// <summary>
		/// Lets a ShaderModel serve as a condition: it is false only for empty and true for any
		/// real version.
		/// </summary>
		public static implicit operator bool(ShaderModel sm)
			=> sm.packed != 0;
		public override string ToString()
			=> packed!=0 ? $"{major}.{minor}" : "max";

		public bool Equals(ShaderModel other)
			=> packed == other.packed;
		public override bool Equals([NotNullWhen(true)] object? obj)
			=> obj is ShaderModel o && o.packed==packed;

		public static bool operator == (ShaderModel a, ShaderModel b)
			=> a.packed == b.packed;
		public static bool operator != (ShaderModel a, ShaderModel b)
			=> a.packed != b.packed;

		public override int GetHashCode()
			=> packed;

		public int CompareTo(ShaderModel other)
			=> packed.CompareTo(other.packed);
		public static bool operator > (ShaderModel a, ShaderModel b)
			=> a.packed > b.packed;
		public static bool operator < (ShaderModel a, ShaderModel b)
			=> a.packed < b.packed;
		public static bool operator >= (ShaderModel a, ShaderModel b)
			=> a.packed >= b.packed;
		public static bool operator <= (ShaderModel a, ShaderModel b)
			=> a.packed <= b.packed;

		private const byte minPackedValue = 0x50;
		private const byte maxPackedValue = 0x7f;
	}
}
