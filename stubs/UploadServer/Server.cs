// Stand-in for the maker's crash-dump upload server, which these sources don't hold: it lets the
// tests and a local run of CrashUploader upload to this machine. It speaks the client's protocol
// (CrashUploader/src/Valletra/Uploads) over HTTP POST on 127.0.0.1 only: it checks the SHA-256
// at the start of each message, answers init with the stored offset and an ECDSA P-521 signature of
// the nonce, stores chunks at the stored offset, and keeps each upload as <folder>/<name>.upload.
// It does not decrypt the uploads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Valletra.Uploads;

namespace UploadServer;

public class Server: IDisposable
{
	/// <summary>
	/// PKCS#8 private half of the key whose public half CrashUploader's ClientGlobals holds.
	/// </summary>
	internal const string identityKey =
		"MIHuAgEAMBAGByqGSM49AgEGBSuBBAAjBIHWMIHTAgEBBEIBdS3kDIur2mqbmHIYpjnQ7eu84KdRpsemjEoCxG4k7LXfzsS4trA0" +
		"1t2HznlACsKJOlmn5/Zhz6Umbftvre7pA7ahgYkDgYYABACyq5BGT7Ob1RE3VklcmHSmWRFl2aeSlNf8PGbzaajqLRlpp71q571e" +
		"Y+4Xix5JT7GkHcXRgrDv4UvDYnc8jyoGKQC1Jpi4Eyp/mOjYlZTgNL2JnzbbnsFuvR0rX/7LkivK3rv4U+2DpK9L308GSEtViMkd" +
		"MNMrNGniE4AJOnSTjUnyBQ==";

	private readonly HttpListener listener = new HttpListener();
	private readonly ECDsa ecdsa = ECDsa.Create();
	private readonly string folder;
	/// <summary>
	/// Announced length of each upload, by path, from its init request.
	/// </summary>
	private readonly Dictionary<string, long> lengths = new Dictionary<string, long>();

	public string url { get; }

	/// <summary>
	/// Port 0 picks a free one.
	/// </summary>
	public Server(string folder, int port = 0)
	{
		this.folder = folder;
		Directory.CreateDirectory(folder);
		ecdsa.ImportPkcs8PrivateKey(Convert.FromBase64String(identityKey), out _);
		if(port == 0)
		{
			var tcp = new TcpListener(IPAddress.Loopback, 0);
			tcp.Start();
			port = ((IPEndPoint)tcp.LocalEndpoint).Port;
			tcp.Stop();
		}
		url = $"http://127.0.0.1:{port}/";
		listener.Prefixes.Add(url);
	}

	public void start()
	{
		listener.Start();
		Task.Run(serve);
	}

	public void Dispose()
	{
		listener.Close();
		ecdsa.Dispose();
	}

	public string uploadPath(ReadOnlySpan<byte> name)
	{
		return Path.Combine(folder, Convert.ToHexStringLower(name) + ".upload");
	}

	/// <summary>
	/// One request at a time; 400 for a message that fails the checks.
	/// </summary>
	private async Task serve()
	{
		while(true)
		{
			HttpListenerContext ctx;
			try
			{
				ctx = await listener.GetContextAsync();
			}
			catch(Exception)
			{
				return;
			}
			try
			{
				var ms = new MemoryStream();
				ctx.Request.InputStream.CopyTo(ms);
				var response = reply(ms.ToArray());
				if(response == null)
					ctx.Response.StatusCode = 400;
				else
					ctx.Response.OutputStream.Write(response);
				ctx.Response.Close();
			}
			catch(Exception)
			{
				// The client went away, e.g. after its timeout.
				ctx.Response.Abort();
			}
		}
	}

	protected virtual byte[]? reply(byte[] request)
	{
		if(request.Length < 48 || !SHA256.HashData(request.AsSpan(32)).AsSpan().SequenceEqual(request.AsSpan(0, 32)))
			return null;
		var id = new Guid(request.AsSpan(32, 16));
		if(id == MessageID.UploadRequest && request.Length == UploaderProto.uploadRequest)
			return init(request);
		if(id == MessageID.ChunkRequest && request.Length >= UploaderProto.chunkRequestHeader)
			return chunk(request);
		return null;
	}

	/// <summary>
	/// Request: hash, id, 16-byte nonce, 64-byte name, int64 length. Response: hash, id, int64 stored
	/// offset (-1 refuses), uint16 signature length, signature.
	/// </summary>
	private byte[] init(byte[] request)
	{
		string path = uploadPath(request.AsSpan(64, 64));
		long length = BitConverter.ToInt64(request, 128);
		long offset = File.Exists(path) ? new FileInfo(path).Length : 0;
		if(offset > length)
			offset = -1;
		else
			lengths[path] = length;
		byte[] sig = ecdsa.SignData(request.AsSpan(48, 16), HashAlgorithmName.SHA512);
		var r = new byte[UploaderProto.uploadResponseHeader + sig.Length];
		MessageID.UploadResponse.TryWriteBytes(r.AsSpan(32));
		BitConverter.TryWriteBytes(r.AsSpan(48), offset);
		BitConverter.TryWriteBytes(r.AsSpan(56), (ushort)sig.Length);
		sig.CopyTo(r, 58);
		return hashed(r);
	}

	/// <summary>
	/// Request: hash, id, 64-byte name, int64 offset, int32 size, bytes. Bytes at or before the stored
	/// end are written (a resent chunk overlaps), later ones are not. Response: hash, id, int64 stored
	/// length, -1 for an upload without init or past its announced length.
	/// </summary>
	private byte[] chunk(byte[] request)
	{
		string path = uploadPath(request.AsSpan(48, 64));
		long offset = BitConverter.ToInt64(request, 112);
		int size = BitConverter.ToInt32(request, 120);
		long stored = -1;
		if(lengths.TryGetValue(path, out long length) && size == request.Length - UploaderProto.chunkRequestHeader &&
			offset >= 0 && offset + size <= length)
		{
			using var fs = new FileStream(path, FileMode.OpenOrCreate);
			if(offset <= fs.Length)
			{
				fs.Position = offset;
				fs.Write(request, UploaderProto.chunkRequestHeader, size);
			}
			stored = fs.Length;
		}
		var r = new byte[UploaderProto.chunkResponse];
		MessageID.ChunkResponse.TryWriteBytes(r.AsSpan(32));
		BitConverter.TryWriteBytes(r.AsSpan(48), stored);
		return hashed(r);
	}

	private static byte[] hashed(byte[] message)
	{
		SHA256.HashData(message.AsSpan(32), message);
		return message;
	}

	/// <summary>
	/// UploadServer <port> <folder>: serves until the process is stopped.
	/// </summary>
	public static int Main(string[] args)
	{
		if(args.Length != 2 || !int.TryParse(args[0], out int port))
		{
			Console.Error.WriteLine("Usage: UploadServer <port> <folder>");
			return 1;
		}
		using var server = new Server(Path.GetFullPath(args[1]), port);
		server.start();
		Console.WriteLine($"Listening on {server.url}, keeping uploads in {Path.GetFullPath(args[1])}. Ctrl+C stops.");
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}
}
