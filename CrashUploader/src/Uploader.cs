using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using CrashUploader.ViewModels;

namespace CrashUploader;

/// <summary>
/// Uploads every listed crash dump not yet uploaded, one after another on the thread pool.
/// </summary>
internal sealed class Uploader: IDisposable
{
	/// <summary>
	/// The maker's upload server. The environment variable replaces it, e.g. to use the stand-in in
	/// stubs/UploadServer.
	/// </summary>
	private const string defaultUrl = "https://downloads.example/speech2text/crash-upload";
	private const string urlVariable = "SPEECH2TEXT_UPLOAD_URL";

	private readonly iProgressVm progress;
	private readonly CrashDumpVM[] dumps;
	private readonly UploaderClient client;
	public Task<string> task { get; }

	/// <summary>
	/// Call on the UI thread: the list is copied here, the work runs on the thread pool.
	/// </summary>
	public Uploader(iProgressVm progress, ObservableCollection<CrashDumpVM> crashDumps)
	{
		this.progress = progress;
		dumps = crashDumps.Where(d => d.status != CrashDumpStatus.Uploaded).ToArray();
		string url = Environment.GetEnvironmentVariable(urlVariable) ?? defaultUrl;
		client = new UploaderClient(url, progress);
		task = Task.Run(uploadAll);
	}

	private string uploadAll()
	{
		int count = 0;
		foreach(var dump in dumps)
		{
			var rs = UploaderUtils.resumeStatus(dump);
			if(rs.status == eResumeStatus.Cancel)
				continue;
			dump.setStatus(progress.dispatcher, CrashDumpStatus.Uploading);
			FileStream stream;
			HashSum name;
			if(rs.status == eResumeStatus.Continue)
			{
				stream = File.OpenRead(dump.info.pathUpload);
				name = rs.name!.Value;
			}
			else
			{
				progress.setStatus("Encrypting " + dump.name, true);
				using var zip = File.OpenRead(dump.info.pathZip);
				stream = UploadCrypto.write(dump.info.pathUpload, zip, out name);
			}
			using(stream)
			{
				progress.setStatus("Uploading " + dump.name, false);
				long offset = client.initialise(name, stream.Length);
				client.upload(name, offset, stream);
			}
			DateTime now = DateTime.UtcNow;
			markUploaded(dump.info.pathZip, now);
			UploaderUtils.deleteFile(dump.info.pathUpload);
			dump.setStatus(progress.dispatcher, CrashDumpStatus.Uploaded, now);
			count++;
		}
		return count == 1 ? "1 crash dump uploaded" : $"{count} crash dumps uploaded";
	}

	/// <summary>
	/// Adds the marker entry that the speech-to-text programs and the next listing read.
	/// </summary>
	private static void markUploaded(string pathZip, DateTime time)
	{
		using var zip = ZipFile.Open(pathZip, ZipArchiveMode.Update);
		zip.CreateEntry(CrashDumpInfo.uploadedEntry).LastWriteTime = time.ToLocalTime();
	}

	/// <summary>
	/// Nothing to release: the HTTP client is shared by every UploaderClient.
	/// </summary>
	public void Dispose()
	{
	}
}
