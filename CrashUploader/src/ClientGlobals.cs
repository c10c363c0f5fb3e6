using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace CrashUploader;

/// <summary>
/// Transport and checks shared by every UploaderClient: one HttpClient, POST of the message bytes to
/// the upload URL. Bytes 0..32 of each message are the SHA-256 of the rest.
/// </summary>
internal sealed class ClientGlobals
{
	/// <summary>
	/// The server's ECDSA P-521 public key, SubjectPublicKeyInfo DER. The server signs the nonce with
	/// its private half; the stand-in in stubs/UploadServer holds that half. UploadCrypto agrees the
	/// upload file's key with it.
	/// </summary>
	internal static readonly byte[] serverIdKey = Convert.FromBase64String(
		"MIGbMBAGByqGSM49AgEGBSuBBAAjA4GGAAQAsquQRk+zm9URN1ZJXJh0plkRZdmnkpTX/Dxm82mo6i0Zaae9aue9XmPuF4seSU+x" +
		"pB3F0YKw7+FLw2J3PI8qBikAtSaYuBMqf5jo2JWU4DS9iZ82257Bbr0dK1/+y5Iryt67+FPtg6SvS99PBkhLVYjJHTDTKzRp4hOACTp0k41J8gU=");

	private readonly HttpClient http = new HttpClient();

	public byte[] generateNonce()
	{
		return RandomNumberGenerator.GetBytes(16);
	}

	public Task<byte[]> requestInit(string url, byte[] request, int msTimeout)
	{
		return post(url, request, msTimeout, false);
	}

	/// <summary>
	/// A timeout throws ChunkTimeoutException, which makes the caller shrink the chunk.
	/// </summary>
	public Task<byte[]> requestChunk(string url, byte[] request, int msTimeout)
	{
		return post(url, request, msTimeout, true);
	}

	private async Task<byte[]> post(string url, byte[] request, int msTimeout, bool chunk)
	{
		SHA256.HashData(request.AsSpan(32), request);
		using var cts = new CancellationTokenSource(msTimeout);
		try
		{
			using var content = new ByteArrayContent(request);
			using var response = await http.PostAsync(url, content, cts.Token);
			response.EnsureSuccessStatusCode();
			return await response.Content.ReadAsByteArrayAsync(cts.Token);
		}
		catch(OperationCanceledException) when(cts.IsCancellationRequested)
		{
			if(chunk)
				throw new ChunkTimeoutException();
			throw new TimeoutException("The upload server did not answer in time");
		}
	}

	public bool hashVerifyResponse(byte[] response)
	{
		if(response.Length < 32)
			return false;
		return SHA256.HashData(response.AsSpan(32)).AsSpan().SequenceEqual(response.AsSpan(0, 32));
	}

	/// <summary>
	/// sk is the server's signature of the nonce, IEEE P1363 format over SHA-512.
	/// </summary>
	public bool verifyServerId(byte[] nonce, ReadOnlySpan<byte> sk)
	{
		using var ecdsa = ECDsa.Create();
		ecdsa.ImportSubjectPublicKeyInfo(serverIdKey, out _);
		return ecdsa.VerifyData(nonce, sk, HashAlgorithmName.SHA512);
	}
}
