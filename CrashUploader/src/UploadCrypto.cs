/*
 * Encrypts a file into an upload file with a plain header, using a fresh ECDH key pair on P-521
 * agreed with the server's public key, and SHA-256 of the shared secret as the AES-256-CBC key.
 * Output is written to a .tmp sibling, then moved over the destination, and the SHA-512 of the
 * finished file becomes its id.
 */
using System.Security.Cryptography;
using System.Buffers.Binary;
using System;
using System.IO;

namespace CrashUploader;

internal static class UploadCrypto
{
	/// <summary>
	/// Written as the first 16 header bytes; resumeStatus compares it to decide whether a stored
	/// file has this layout.
	/// </summary>
	public static readonly Guid formatVersion = new Guid("f4ad731d-7095-4945-9ab9-3635957c9194");
	public static ECCurve curve => ECCurve.NamedCurves.nistP521;

	public static FileStream write(string dest, FileStream source, out HashSum id)
	{
		// dest with its extension replaced by .tmp.
		var temp = Path.ChangeExtension(dest, ".tmp");
		try
		{
			writeTemp(temp, source, out id);
			// writeTemp has closed the temp file by now, so the move can take it; finally then
			// finds no temp left, or removes a partial one after a failure.
			UploaderUtils.moveFile(dest, temp);
			return File.OpenRead(dest);
		}
		finally
		{
			UploaderUtils.deleteFile(temp);
		}
	}

	internal static void writeTemp(string temp, FileStream source, out HashSum id)
	{
		var hash = HashSum.compute(source);

		// A new key pair on every call, so each output has its own public key and AES key.
		using var ecdhLocal = ECDiffieHellman.Create(curve);
		var publicKey = ecdhLocal.PublicKey.ExportSubjectPublicKeyInfo();

		// Agreed with the server's key, so the server derives the same secret from its private half
		// and the public key in the header.
		using var ecdhRemote = ECDiffieHellman.Create();
		ecdhRemote.ImportSubjectPublicKeyInfo(ClientGlobals.serverIdKey, out _);
		var sharedSecret = ecdhLocal.DeriveKeyMaterial(ecdhRemote.PublicKey);

		using var aes = Aes.Create();
		aes.KeySize = 256;
		aes.Mode = CipherMode.CBC;
		aes.Padding = PaddingMode.PKCS7;

		aes.Key = Net4Compat.sha256(sharedSecret);
		// The raw secret is wiped once it has been hashed into the key.
		CryptographicOperations.ZeroMemory(sharedSecret);
		aes.GenerateIV();
		byte[] iv = aes.IV;

		// Header: 16-byte format Guid, 64-byte SHA-512 of the plain source, then little-endian
		// uint16 lengths of the public key and IV; those two follow the header in that order, then
		// the ciphertext.
		byte[] head = new byte[16 + 64 + 2 + 2];
		var span = head.AsSpan();
		formatVersion.TryWriteBytes(span);
		hash.bytes.AsSpan().CopyTo(span.Slice(16));
		// checked throws on a length above 65535 instead of storing a truncated one.
		BinaryPrimitives.WriteUInt16LittleEndian(span.Slice(80), checked((ushort)publicKey.Length));
		BinaryPrimitives.WriteUInt16LittleEndian(span.Slice(82), checked((ushort)iv.Length));

		using var fs = File.Create(temp);
		fs.Write(head);
		fs.Write(publicKey);
		fs.Write(iv);
		// leaveOpen is true, so disposing the CryptoStream writes the final padded block but keeps
		// fs open for hashing.
		using(var cs = new CryptoStream(fs, aes.CreateEncryptor(), CryptoStreamMode.Write, true))
		{
			source.Seek(0, SeekOrigin.Begin);
			source.CopyTo(cs);
			cs.Flush();
		}
		fs.Flush(true);
		// Hashes the encrypted file from its start, giving the same value resumeStatus computes
		// for a resumable stored file.
		id = HashSum.compute(fs);
	}
}
