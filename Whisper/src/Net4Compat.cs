using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// The helpers that .NET Framework 4.8 lacks, forwarded to the runtime's own; public, because
/// TranscribeFile calls them too.
/// </summary>
public static class Net4Compat
{
	public static void ReadExactly(Stream stream, byte[] arr) => stream.ReadExactly(arr);

	public static Span<byte> TrimEnd(Span<byte> span, byte value) => span.TrimEnd(value);

	public static string GetString(Encoding encoding, ReadOnlySpan<byte> bytes) => encoding.GetString(bytes);

	public static int GetBytes(Encoding encoding, string chars, Span<byte> bytes) => encoding.GetBytes(chars, bytes);

	/// <summary>
	/// Milliseconds since the system started.
	/// </summary>
	public static long tickCount64 => Environment.TickCount64;

	public static int clamp(int value, int min, int max) => Math.Clamp(value, min, max);

	public static double clamp(double value, double min, double max) => Math.Clamp(value, min, max);

	public static bool TryAdd<K, V>(Dictionary<K, V> dict, K key, V value) where K : notnull => dict.TryAdd(key, value);

	/// <summary>
	/// An array is read in place; any other list is copied.
	/// </summary>
	public static ReadOnlySpan<T> span<T>(IReadOnlyList<T> list) => list as T[] ?? list.ToArray();

	public static string[] Split(string str, char separator, StringSplitOptions options) => str.Split(separator, options);

	public static StringBuilder AppendJoin(StringBuilder sb, string separator, IEnumerable<string> values) => sb.AppendJoin(separator, values);
}
