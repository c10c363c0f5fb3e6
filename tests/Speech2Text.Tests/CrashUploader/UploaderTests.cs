/*
 * Tests the crash uploader against a local upload server in a per-test temporary folder that
 * Dispose deletes. The tests cover resumed uploads, decrypting the encrypted upload file with the
 * server key, rejecting corrupted or forged init responses, the resume decision for an existing
 * upload file, and hashing a stream.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using CrashUploader;
using CrashUploader.ViewModels;
using UploadServer;
using Xunit;

namespace Speech2Text.Tests;

public sealed class UploaderTests: IDisposable
{
	private readonly string dir = Directory.CreateTempSubdirectory("crash").FullName;

	public void Dispose()
	{
		Directory.Delete(dir, true);
	}

	private sealed class Progress: iUploadProgress
	{
		/// <summary>
		/// Starts at -1, so the final 1.0 check proves setProgress was called.
		/// </summary>
		public double value = -1;
		public void setProgress(double completed) => value = completed;
	}

	/// <summary>
	/// Changes one byte of the stand-in's init response, then fixes its hash or not.
	/// </summary>
	private sealed class Tampered: Server
	{
		private readonly int at;
		private readonly bool rehash;

		public Tampered(string folder, int at, bool rehash): base(folder)
		{
			this.at = at;
			this.rehash = rehash;
		}

		protected override byte[]? reply(byte[] request)
		{
			var r = base.reply(request)!;
			// A negative at counts from the end, so -1 flips the top bit of the last byte.
			r[at < 0 ? r.Length + at : at] ^= 0x80;
			// Writes the SHA-256 of bytes 32 onwards into the first 32 bytes, so only that hash is
			// made valid again and later checks must catch the change.
			if(rehash)
				SHA256.HashData(r.AsSpan(32), r);
			return r;
		}
	}

	private FileStream write(byte[] data)
	{
		string path = Path.Combine(dir, "dump.upload");
		File.WriteAllBytes(path, data);
		return File.OpenRead(path);
	}

	[Theory]
	[InlineData(0)]
	[InlineData(2500000)]
	public void uploadStoresTheFile(int partial)
	{
		// 3 MiB of random data; the 2,500,000 case leaves 645,728 bytes to send after resuming.
		byte[] data = RandomNumberGenerator.GetBytes(3 * 1024 * 1024);
		using var fs = write(data);
		var name = HashSum.compute(fs);
		using var server = new Server(Path.Combine(dir, "server"));
		server.start();
		if(partial > 0)
			File.WriteAllBytes(server.uploadPath(name.bytes), data[..partial]);

		var progress = new Progress();
		var client = new UploaderClient(server.url, progress);
		long offset = client.initialise(name, fs.Length);
		// initialise must report the bytes the server already holds as the resume offset.
		Assert.Equal(partial, offset);
		client.upload(name, offset, fs);

		Assert.Equal(1.0, progress.value);
		Assert.Equal(data, File.ReadAllBytes(server.uploadPath(name.bytes)));
	}

	/// <summary>
	/// The server decrypts an upload file with its private key and the client key in the header.
	/// </summary>
	[Fact]
	public void uploadFileDecryptsWithTheServerKey()
	{
		byte[] data = RandomNumberGenerator.GetBytes(5000);
		using var source = write(data);
		string path = Path.Combine(dir, "dump.enc");
		UploadCrypto.writeTemp(path, source, out _);

		byte[] file = File.ReadAllBytes(path);
		// Header layout read here: the key length is at 80, the IV length at 82, the client public
		// key starts at 84, and the IV and then the ciphertext follow it.
		int keyLength = BinaryPrimitives.ReadUInt16LittleEndian(file.AsSpan(80));
		int ivLength = BinaryPrimitives.ReadUInt16LittleEndian(file.AsSpan(82));
		using var server = ECDiffieHellman.Create();
		server.ImportPkcs8PrivateKey(Convert.FromBase64String(Server.identityKey), out _);
		using var client = ECDiffieHellman.Create();
		client.ImportSubjectPublicKeyInfo(file.AsSpan(84, keyLength), out _);
		using var aes = Aes.Create();
		// The AES key is the SHA-256 of the ECDH shared secret between the server's private key
		// and the client's public key.
		aes.Key = SHA256.HashData(server.DeriveKeyMaterial(client.PublicKey));
		Assert.Equal(data, aes.DecryptCbc(file.AsSpan(84 + keyLength + ivLength), file.AsSpan(84 + keyLength, ivLength)));
	}

	[Theory]
	[InlineData(0, false, "Corrupt response bytes")]
	[InlineData(40, true, "Unexpected response header")]
	[InlineData(55, true, "Unable to initialise the upload")]
	[InlineData(-1, true, "The server is not authentic")]
	public void initRejectsBadResponses(int at, bool rehash, string message)
	{
		using var fs = write(new byte[100]);
		using var server = new Tampered(Path.Combine(dir, "server"), at, rehash);
		server.start();
		var client = new UploaderClient(server.url, new Progress());
		// Byte 0 without rehash breaks the leading hash itself; the other cases keep that hash
		// valid, so the later checks are reached in turn.
		var ex = Assert.Throws<ArgumentException>(() => client.initialise(HashSum.compute(fs), fs.Length));
		Assert.StartsWith(message, ex.Message);
	}

	[Theory]
	[InlineData("zip gone", "Cancel")]
	[InlineData("none", "Restart")]
	[InlineData("short", "Cancel")]
	[InlineData("other format", "Restart")]
	[InlineData("other zip", "Restart")]
	[InlineData("matching", "Continue")]
	public void resumeStatusChecksTheUploadFile(string upload, string expected)
	{
		string zipPath = Path.Combine(dir, "dump.zip");
		using(var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
			zip.CreateEntry("crash.dmp");
		var vm = new CrashDumpVM(new CrashDumpInfo(zipPath));
		// The upload file starts with the format version bytes and the SHA-512 of the zip,
		// followed by two more bytes.
		byte[] head = [.. UploadCrypto.formatVersion.ToByteArray(), .. SHA512.HashData(File.ReadAllBytes(zipPath)), 1, 2];
		if(upload == "other format")
			head[3] ^= 1;
		if(upload == "other zip")
			head[20] ^= 1;
		if(upload != "none")
			File.WriteAllBytes(vm.info.pathUpload, upload == "short" ? head[..40] : head);
		if(upload == "zip gone")
			File.Delete(zipPath);

		var rs = UploaderUtils.resumeStatus(vm);

		Assert.Equal(expected, rs.status.ToString());
		// Every status but Continue leaves no upload file behind.
		Assert.Equal(expected == "Continue", File.Exists(vm.info.pathUpload));
		// On Continue, the upload name is the SHA-512 of the whole header written.
		if(expected == "Continue")
			Assert.Equal(SHA512.HashData(head), rs.name!.Value.bytes);
	}

	[Fact]
	public void hashSumCoversTheWholeStream()
	{
		byte[] data = RandomNumberGenerator.GetBytes(1000);
		using var fs = write(data);
		// Starting mid-stream checks that compute hashes from the start whatever the position, and
		// leaves the stream at its end.
		fs.Position = 500;
		var hash = HashSum.compute(fs);
		Assert.Equal(data.Length, fs.Position);
		Assert.Equal(Convert.ToHexStringLower(SHA512.HashData(data)), hash.ToString());
		Assert.Equal("", default(HashSum).ToString());
	}
}
