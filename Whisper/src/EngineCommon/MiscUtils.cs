using System;
using System.Collections.Generic;

namespace EngineCommon
{
	static class MiscUtils
	{
		/// <summary>
		/// "1 token", "3 tokens", "0 tokens".
		/// </summary>
		public static string pluralString(int count, string noun)
			=> count == 1 ? $"{count} {noun}" : $"{count} {noun}s";

		public static string printMemoryUse(in Stats.MemoryUse mu)
			=> $"{printBytes(mu.bytesSystemMem)} RAM, {printBytes(mu.bytesVram)} VRAM";

		static string printBytes(long bytes)
		{
			const double kb = 1 << 10, mb = 1 << 20, gb = 1 << 30;
			if(bytes < kb)
				return pluralString((int)bytes, "byte");
			if(bytes < mb)
				return $"{bytes / kb:0.#} KB";
			if(bytes < gb)
				return $"{bytes / mb:0.#} MB";
			return $"{bytes / gb:0.##} GB";
		}

		/// <summary>
		/// The value stored under the key, created and stored on the first call.
		/// </summary>
		public static V ObtainOnce<K, V>(this Dictionary<K, V> dict, K key, Func<K, V> create) where K : notnull
		{
			if(!dict.TryGetValue(key, out V? value))
			{
				value = create(key);
				dict.Add(key, value);
			}
			return value;
		}

		/// <summary>
		/// The exception that tells what failed, from inside the wrappers of type initializers.
		/// </summary>
		public static Exception unwrap(this Exception ex)
		{
			while(ex is TypeInitializationException && ex.InnerException != null)
				ex = ex.InnerException;
			return ex;
		}
	}
}
