using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CollectionUtils
{
	internal static class ListExt
	{
		/// <summary>
		/// The list's own items, valid until the list is next resized.
		/// </summary>
		public static Span<T> span<T>(this List<T> list) => CollectionsMarshal.AsSpan(list);

		public static void reserveExtra<T>(this List<T> list, int extra) => list.EnsureCapacity(checked(list.Count + extra));
	}
}
