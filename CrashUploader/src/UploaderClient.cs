/*
 * Client side of the upload protocol. initialise sends a request naming the encrypted file and its
 * length, checks the response hash, id and the server's signature over the nonce, and returns the
 * offset the server already holds. upload then sends the rest through UploadState from that
 * offset, shrinking chunks after timeouts and retrying once after other failures. Chunk size is
 * per-client state, so a size reduced by timeouts carries over to later uploads on the same
 * client.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Valletra.Uploads;

namespace CrashUploader;

internal sealed partial class UploaderClient
{
	/// <summary>
	/// 2048 ms for the initial request; chunks get 32768 ms.
	/// </summary>
	private const int msInitTimeout = 2 * 1024;
	private const int msChunkTimeout = 8 * 4 * 1024;

	/// <summary>
	/// Timeouts halve the chunk from maxChunk down to this: 2 MiB, 1 MiB, 512 KiB, 256 KiB, 128
	/// KiB.
	/// </summary>
	private const int minChunkSize = 128 * 1024;
	private int currentChunkSize = UploaderProto.maxChunk;

	private static readonly ClientGlobals globals = new ClientGlobals();

	private readonly iUploadProgress progress;
	private readonly string url;

	public UploaderClient(string url, iUploadProgress progress)
	{
		this.progress = progress;
		this.url = url;
	}

	public long initialise(in HashSum name, long length)
	{
		try
		{
			// Blocks the caller until the request finishes; throwInner rethrows the first inner
			// exception with its original stack, and throw only runs if there is none.
			return initialiseAsync(name, length).Result;
		}
		catch(AggregateException ae)
		{
			throwInner(ae);
			throw;
		}
	}

	private async Task<long> initialiseAsync(HashSum name, long length)
	{
		var nonce = globals.generateNonce();
		byte[] request = new byte[UploaderProto.uploadRequest];
		// Bytes 0 to 31 are left unwritten here; from offset 32 come a 16-byte message id, the
		// nonce, the 64-byte name and the 8-byte length, so 136 bytes fit a 16-byte nonce exactly
		// and a longer one makes append throw.
		int p = 32;
		append(MessageID.UploadRequest.ToByteArray(), request, ref p);
		append(nonce, request, ref p);
		append(name.bytes, request, ref p);
		append(BitConverter.GetBytes(length), request, ref p);
		var response = await globals.requestInit(url, request, msInitTimeout);
		if(!globals.hashVerifyResponse(response))
			throw new ArgumentException("Corrupt response bytes; SHA-256 doesn’t match");
		// Response layout: 16-byte id at 32, int64 offset at 48, uint16 key length at 56, then
		// that many bytes from 58.
		var uid = new Guid(response.AsSpan(32, 16));
		if(uid != MessageID.UploadResponse)
			throw new ArgumentException("Unexpected response header");

		long offset = BitConverter.ToInt64(response, 48);
		// A negative offset means the server refused the upload.
		if(offset < 0)
			throw new ArgumentException("Unable to initialise the upload");

		ushort skLength = BitConverter.ToUInt16(response, 56);
		// For example skLength 132 needs exactly 190 bytes; any extra or missing bytes are
		// rejected.
		if(response.Length != UploaderProto.uploadResponseHeader + skLength)
			throw new ArgumentException("Unexpected response length");

		var sk = response.AsSpan(58);
		bool sigValid;
		Exception ex;
		try
		{
			// An exception while verifying counts as a bad signature and is kept as the inner
			// exception.
			sigValid = globals.verifyServerId(nonce, sk);
			ex = null;
		}
		catch(Exception e)
		{
			sigValid = false;
			ex = e;
		}
		if(!sigValid)
			throw new ArgumentException("The server is not authentic", ex);

		return offset;
	}

	[StructLayout(LayoutKind.Auto)]
	private partial struct UploadState
	{
		private static readonly ReadOnlyMemory<byte> idChunkRequest =
			MessageID.ChunkRequest.ToByteArray();

		private readonly HashSum name;
		private readonly long length;
		private long offset;
		private readonly double progressMul;
		private readonly FileStream stream;
		private readonly UploaderClient client;

		public UploadState(in HashSum name, long offset, FileStream stream, UploaderClient client)
		{
			this.name = name;
			this.stream = stream;
			length = stream.Length;
			// Turns a byte offset into a fraction, e.g. 1 MiB of 4 MiB gives 0.25, reported at
			// once so a resumed upload shows where it left off.
			progressMul = 1.0 / length;
			this.offset = offset;
			this.client = client;
			client.progress.setProgress(progressMul * offset);
		}

		/// <summary>
		/// Done once offset reaches or passes the stream length.
		/// </summary>
		public bool complete => offset >= length;
	}

	public void upload(in HashSum name, long offset, FileStream stream)
	{
		var us = new UploadState(name, offset, stream, this);
		bool exLocked = false;
		// timeoutRetry tells the next chunk attempt that it follows a timeout; exLocked marks that
		// the previous attempt failed.
		bool timeoutRetry = false;
		while(!us.complete)
		{
			try
			{
				// Success clears both flags, so only consecutive failures count.
				us.uploadChunk(timeoutRetry);
				timeoutRetry = false;
				exLocked = false;
			}
			catch(ChunkTimeoutException)
			{
				timeoutRetry = true;
				// While the chunk can still shrink, a timeout is retried at half the size without
				// counting as a failure.
				if(currentChunkSize > minChunkSize)
				{
					currentChunkSize /= 2;
					continue;
				}
				// At the minimum size, a first timeout gets one retry and a second one in a row is
				// rethrown.
				if(!exLocked)
				{
					exLocked = true;
				}
				else throw;
			}
			catch(Exception) when(!exLocked)
			{
				// Any other exception gets one retry; the filter lets a second consecutive one
				// escape.
				exLocked = true;
			}
		}
	}

	private static void throwInner(AggregateException ae)
	{
		// Flatten merges nested AggregateExceptions, so the first real exception is rethrown with
		// ExceptionDispatchInfo keeping its original stack trace.
		var inner = ae.Flatten().InnerException;
		if(inner != null)
			ExceptionDispatchInfo.Capture(inner).Throw();
	}

	private static void append(ReadOnlySpan<byte> span, byte[] arr, ref int offset)
	{
		// Copies span at offset and advances offset past it; throws if arr lacks room.
		span.CopyTo(arr.AsSpan(offset, span.Length));
		offset += span.Length;
	}

}
