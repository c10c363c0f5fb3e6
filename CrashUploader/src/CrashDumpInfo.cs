using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace CrashUploader;

/// <summary>
/// One crash-dump zip, and the encrypted upload file made from it beside it.
/// </summary>
internal sealed class CrashDumpInfo
{
	/// <summary>
	/// An entry of this name in the zip marks it uploaded; its time is the upload time.
	/// </summary>
	public const string uploadedEntry = "uploaded.bin";

	public string pathZip { get; }
	public string pathUpload { get; }
	public DateTime? uploaded { get; set; }
	public CrashDumpMeta meta { get; }

	/// <summary>
	/// Throws when the file is not a readable zip.
	/// </summary>
	public CrashDumpInfo(string pathZip)
	{
		this.pathZip = pathZip;
		pathUpload = Path.ChangeExtension(pathZip, ".upload");
		using var zip = ZipFile.OpenRead(pathZip);
		uploaded = zip.GetEntry(uploadedEntry)?.LastWriteTime.UtcDateTime;
		// The crash time is the newest dump in the zip; the zip's own time changes when it is marked
		// uploaded.
		var dumps = zip.Entries.Where(e => e.FullName != uploadedEntry).ToArray();
		DateTime timestamp = dumps.Length > 0 ? dumps.Max(e => e.LastWriteTime.UtcDateTime) :
			File.GetLastWriteTimeUtc(pathZip);
		meta = new CrashDumpMeta(timestamp, Path.GetFileName(pathZip));
	}
}

/// <summary>
/// What the list shows of a crash dump.
/// </summary>
internal sealed class CrashDumpMeta
{
	public readonly DateTime timestamp;
	private readonly string fileName;

	public CrashDumpMeta(DateTime timestamp, string fileName)
	{
		this.timestamp = timestamp;
		this.fileName = fileName;
	}

	public override string ToString()
	{
		return $"{timestamp.ToLocalTime():g}  {fileName}";
	}
}
