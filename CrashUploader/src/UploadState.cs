using System;
using System.IO;
using Valletra.Uploads;

namespace CrashUploader;

partial class UploaderClient
{
	partial struct UploadState
	{
		/// <summary>
		/// Sends the file bytes from offset, at most currentChunkSize of them, and moves offset to the
		/// one the server reports. After a timeout the server may have stored the lost chunk, so the
		/// offset is asked for again first.
		/// </summary>
		public void uploadChunk(bool timeoutRetry)
		{
			if(timeoutRetry)
			{
				offset = client.initialise(name, length);
				if(complete)
					return;
			}
			int size = (int)Math.Min(client.currentChunkSize, length - offset);
			// Request layout: 32-byte hash, message id, 64-byte name, int64 offset, int32 size, then
			// the bytes.
			byte[] request = new byte[UploaderProto.chunkRequestHeader + size];
			int p = 32;
			append(idChunkRequest.Span, request, ref p);
			append(name.bytes, request, ref p);
			append(BitConverter.GetBytes(offset), request, ref p);
			append(BitConverter.GetBytes(size), request, ref p);
			stream.Seek(offset, SeekOrigin.Begin);
			stream.ReadExactly(request, p, size);

			var response = globals.requestChunk(client.url, request, msChunkTimeout).GetAwaiter().GetResult();
			if(!globals.hashVerifyResponse(response) || response.Length != UploaderProto.chunkResponse ||
				new Guid(response.AsSpan(32, 16)) != MessageID.ChunkResponse)
				throw new IOException("Unexpected response to a chunk");
			long stored = BitConverter.ToInt64(response, 48);
			if(stored < 0)
				throw new IOException("The server refused the chunk");
			offset = stored;
			client.progress.setProgress(progressMul * offset);
		}
	}
}
