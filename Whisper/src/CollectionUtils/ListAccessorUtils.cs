/*
 * Finds by reflection the generic MemoryExtensions.AsSpan overload that takes an array, a start
 * and a length, caches it once in a static field, and closes it over the requested element type on
 * each asSpan call. If no such overload exists, type initialization fails.
 */
using System;
using System.Reflection;

namespace CollectionUtils
{
	internal static class ListAccessorUtils
	{
		public static MethodInfo asSpan<T>() where T : unmanaged
			=> miAsSpanGeneric.MakeGenericMethod(typeof(T));

		private static MethodInfo findAsSpan()
		{
			foreach (var mi in typeof(MemoryExtensions).GetMethods(BindingFlags.Static | BindingFlags.Public))
				if (mi.IsGenericMethodDefinition && mi.Name == "AsSpan")
				{
					var pp = mi.GetParameters();
					if (pp.Length == 3 && pp[0].ParameterType.IsArray && pp[0].ParameterType.GetElementType().IsGenericParameter
						&& pp[1].ParameterType == typeof(int) && pp[2].ParameterType == typeof(int))
						return mi;
				}
			throw new ApplicationException();
		}

		private static readonly MethodInfo miAsSpanGeneric = findAsSpan();
	}
}
