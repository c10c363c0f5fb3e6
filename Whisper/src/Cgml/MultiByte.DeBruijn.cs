using System;

namespace Cgml
{
	internal static partial class MultiByte
	{
		/// <summary>
		/// floor(log2) of a value with every bit below its highest set, indexed by the top five
		/// bits of that value times 0x07C4ACDD.
		/// </summary>
		private static ReadOnlySpan<byte> Log2DeBruijn =>
		[
			0, 9, 1, 10, 13, 21, 2, 29, 11, 14, 16, 18, 22, 25, 3, 30,
			8, 12, 20, 28, 15, 17, 24, 7, 19, 27, 23, 6, 26, 5, 4, 31
		];
	}
}
