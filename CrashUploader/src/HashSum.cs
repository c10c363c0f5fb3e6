/*
 * Wraps a 64-byte SHA-512 digest of a whole file. It serves both as the source hash inside upload
 * headers and as the name of a stored upload, and ToString gives its lowercase hex form.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CrashUploader;

internal readonly struct HashSum
{
	internal readonly byte[] bytes;

	private HashSum(byte[] bytes)
	{
		// Only SHA-512 output is accepted, so every constructed value holds exactly 64 bytes.
		if(bytes.Length != 64)
			throw new ArgumentException();
		this.bytes = bytes;
	}

	public static HashSum compute(FileStream stream)
	{
		using var sha512 = SHA512.Create();
		// Rewinds first, so the hash covers the whole file whatever the stream's position; the
		// stream is left at its end.
		stream.Seek(0, SeekOrigin.Begin);
		return new HashSum(sha512.ComputeHash(stream));
	}

	public override string ToString()
	{
		// A default-constructed struct has null bytes and prints as empty.
		if(bytes == null)
			return string.Empty;
		var sb = new StringBuilder(bytes.Length * 2);
		foreach(var b in bytes)
			sb.AppendFormat("{0:x2}", b);
		return sb.ToString();
	}
}
