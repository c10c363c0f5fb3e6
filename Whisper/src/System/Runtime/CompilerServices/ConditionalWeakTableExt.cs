using System.Collections.Generic;

namespace System.Runtime.CompilerServices
{
	internal static class ConditionalWeakTableExt
	{
		/// <summary>
		/// A snapshot of the live entries, so the caller may change the table while looping.
		/// </summary>
		public static List<KeyValuePair<K, V>> list<K, V>(this ConditionalWeakTable<K, V> table)
			where K : class
			where V : class?
			=> new List<KeyValuePair<K, V>>(table);
	}
}
