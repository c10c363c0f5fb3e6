/*
 * Stream and hashing helpers shaped like newer .NET APIs: exact reads, whole-array writes,
 * SHA-256, and writing a Guid into a span.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Security.Cryptography;

namespace CrashUploader;

internal static class Net4Compat
{
	public static void ReadExactly(this Stream stream, byte[] arr, int offset, int count)
	{
		while(count > 0)
		{
			// Read may return fewer bytes than asked, so the loop repeats; a zero return before
			// count reaches zero means the stream ended early.
			int red = stream.Read(arr, offset, count);
			if(red <= 0)
				throw new EndOfStreamException();
			offset += red;
			count -= red;
		}
	}

	public static void ReadExactly(this Stream stream, byte[] arr)
	{
		ReadExactly(stream, arr, 0, arr.Length);
	}

	public static void Write(this Stream stream, byte[] arr)
	{
		stream.Write(arr, 0, arr.Length);
	}

	public static byte[] sha256(byte[] arr)
	{
		using var sha256 = SHA256.Create();
		return sha256.ComputeHash(arr);
	}

	public static bool TryWriteBytes(this in Guid guid, Span<byte> destination)
	{
		// A Guid is 16 bytes; a shorter destination returns false and nothing is written.
		if(destination.Length < 16)
			return false;
		Guid g = guid;
		// Uses ToByteArray's byte order, which new Guid(byte[]) reads back, as readGuid does.
		g.ToByteArray().AsSpan().CopyTo(destination);
		return true;
	}
}
