/*
 * Provides ZeroMemory, which wipes secret bytes such as derived key material by clearing the span.
 */
using System;
using System.Runtime.CompilerServices;

namespace CrashUploader;

internal static class CryptographicOperations
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static void ZeroMemory(Span<byte> span)
	{
		span.Clear();
	}
}
