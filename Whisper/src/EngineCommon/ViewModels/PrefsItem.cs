/*
 * A base list item whose ToString is its display text, and an enum item that pairs each value of T
 * with its description. reflect builds one item per pair from EnumDescriptions.reflect, in the
 * same order.
 */
using System;
using System.Collections.Generic;
using Cgml;

namespace EngineCommon.ViewModels
{
    public class PrefsItem
    {
        private readonly string displayName;
        public override string ToString() => displayName;
        public PrefsItem(string displayName)
        {
            this.displayName = displayName;
        }
    }

    public sealed class EnumItem<T> : PrefsItem where T : struct, Enum
    {
        public readonly T value;
        private EnumItem(KeyValuePair<T, string> kvp) : base(kvp.Value) { this.value = kvp.Key; }
        public static EnumItem<T>[] reflect()
        {
            var pairs = EnumDescriptions.reflect<T>();
            var rez = new EnumItem<T>[pairs.Length];
            for (int i = 0; i < pairs.Length; i++)
                rez[i] = new(pairs[i]);
            return rez;
        }
    }
}
