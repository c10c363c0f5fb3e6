/*
 * File helpers for the upload: deciding whether a stored encrypted upload file can be resumed,
 * deleting files while ignoring errors, and moving a file over an existing one through
 * MoveFileExW. resumeStatus keeps a stored file only if its header holds the current format Guid
 * and the SHA-512 of the current zip.
 */
using System.Security.Cryptography;
using System;
using CrashUploader.ViewModels;
using System.IO;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace CrashUploader;

internal static class UploaderUtils
{
	[DllImport("kernel32.dll", EntryPoint = "MoveFileExW", ExactSpelling = true, SetLastError = true,
		CharSet = CharSet.Unicode)]
	private static extern bool MoveFileExW(string src, string dest, uint flags);


	public static ResumeStatus resumeStatus(CrashDumpVM dump)
	{
		// Without the zip there is nothing to upload, so any leftover upload file is removed.
		if(!dump.zipExists)
		{
			deleteFile(dump.info.pathUpload);
			return ResumeStatus.cancel();
		}
		if(!File.Exists(dump.info.pathUpload))
			return ResumeStatus.restart();
		try
		{
			using var zip = File.OpenRead(dump.info.pathZip);
			using var uploadFile = File.OpenRead(dump.info.pathUpload);
			// The start of the header as UploadCrypto.writeTemp writes it: the 16-byte format Guid
			// and the 64-byte hash of the plain source.
			byte[] arr = new byte[16 + 64];
			uploadFile.Seek(0, SeekOrigin.Begin);
			uploadFile.ReadExactly(arr);
			var headerGuid = readGuid(arr);
			if(headerGuid == UploadCrypto.formatVersion)
			{
				var zipHash = HashSum.compute(zip);
				// A matching hash means the stored file was encrypted from this exact zip.
				if(arr.AsSpan(16).SequenceEqual(zipHash.bytes))
				{
					// resumable
					return ResumeStatus.continueUpload(HashSum.compute(uploadFile));
				}
			}
			// not resumable
			uploadFile.Dispose();
			// The file was closed just before, since File.OpenRead shares only reading and the
			// delete would otherwise fail silently.
			deleteFile(dump.info.pathUpload);
			return ResumeStatus.restart();
		}
		catch
		{
			// Any read error, including a file shorter than 80 bytes, discards the stored file and
			// cancels.
			deleteFile(dump.info.pathUpload);
			return ResumeStatus.cancel();
		}
	}

	public static void deleteFile(string path)
	{
		// Missing files and delete errors are both ignored.
		try
		{
			if(File.Exists(path))
				File.Delete(path);
		}
		catch
		{
		}
	}

	private static Guid readGuid(ReadOnlySpan<byte> span)
	{
		if(span.Length < 16)
			throw new ArgumentException();
		// new Guid(byte[]) reverses Guid.ToByteArray, matching how TryWriteBytes wrote the header.
		return new Guid(span.Slice(0, 16).ToArray());
	}

	public static void moveFile(string dest, string src)
	{
		const uint MOVEFILE_REPLACE_EXISTING = 0x00000001;

		// MOVEFILE_REPLACE_EXISTING overwrites dest if it is present.
		if(MoveFileExW(src, dest, MOVEFILE_REPLACE_EXISTING))
			return;
		// Win32Exception() takes the last error set by the failed MoveFileExW.
		throw new Win32Exception();
	}
}
