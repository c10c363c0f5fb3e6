/*
 * Builds value-to-text pairs for any enum type through reflection, using each member's
 * DescriptionAttribute text when it has one and the member name otherwise. reflect keeps every
 * declared member in the order Enum.GetValues returns them, while dictionary keeps only the first
 * entry for each distinct value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace EngineCommon
{
    public static class EnumDescriptions
    {
        /// <summary>
        /// Relies on Enum.GetValues and Enum.GetNames returning parallel arrays, so index i names
        /// the same member in both.
        /// </summary>
        private static KeyValuePair<TEnum, string> item<TEnum>(Type type, TEnum[] values, string[] names, int i)
            where TEnum : struct, Enum
        {
            string name = names[i];
            // If the member has no field or no attribute, the member name itself is used.
            string description = type.GetField(name)?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
            return new KeyValuePair<TEnum, string>(values[i], description);
        }

        public static KeyValuePair<TEnum, string>[] reflect<TEnum>()
            where TEnum : struct, Enum
        {
            var values = (TEnum[])Enum.GetValues(typeof(TEnum));
            var names = Enum.GetNames(typeof(TEnum));
            // Aliases, meaning two names with one value, give two entries with the same key here.
            var arr = new KeyValuePair<TEnum, string>[values.Length];
            var type = typeof(TEnum);
            for (int i = 0; i < values.Length; ++i)
            {
                arr[i] = item(type, values, names, i);
            }
            return arr;
        }
        public static Dictionary<TEnum, string> dictionary<TEnum>()
            where TEnum : struct, Enum
        {
            var values = (TEnum[])Enum.GetValues(typeof(TEnum));
            var names = Enum.GetNames(typeof(TEnum));
            var dict = new Dictionary<TEnum, string>(values.Length);
            var type = typeof(TEnum);
            for (int i = 0; i < values.Length; ++i)
            {
                var kv = item(type, values, names, i);
                // E.g. with A = 1 and B = 1, whichever comes first in array order is kept, and the
                // other's description is dropped.
                if (!dict.ContainsKey(kv.Key))
                {
                    //some enumerations declare the same value more than once
                    dict.Add(kv.Key, kv.Value);
                }
            }
            return dict;
        }
    }
}
