/*
 * View model for one crash dump archive in the list. The constructor derives the status from the
 * loaded info: a recorded upload time means Uploaded, an existing upload file means Uploading,
 * otherwise LocalOnly, and each status gets a tooltip. setStatus changes the status later and
 * raises change notices for all properties on the UI dispatcher. Instances sort newest first.
 */
using System;
using System.Windows.Threading;
using System.Windows;
using System.IO;

namespace CrashUploader.ViewModels;

internal enum CrashDumpStatus: byte
{
	LocalOnly,
	Uploading,
	Uploaded,
}

public sealed class CrashDumpVM: PropertyChangedBase, IComparable<CrashDumpVM>
{
	internal readonly CrashDumpInfo info;

	/// <summary>
	/// Checked on every read, so it reflects files removed since loading.
	/// </summary>
	internal bool zipExists => File.Exists(info.pathZip);
	internal string name => Path.GetFileName(info.pathZip);

	internal CrashDumpVM(CrashDumpInfo info)
	{
		this.info = info;
		status = CrashDumpStatus.LocalOnly;

		if(info.uploaded != null)
		{
			status = CrashDumpStatus.Uploaded;
			statusTooltip = printTooltip(info.uploaded.Value);
		}
		else if(File.Exists(info.pathUpload))
		{
			status = CrashDumpStatus.Uploading;
		}
		ensureTooltip();
	}

	internal CrashDumpStatus status { get; private set; }
	public string statusTooltip { get; private set; } = string.Empty;

	public int CompareTo(CrashDumpVM other)
	{
		// Compares other to this, reversing the order, so sorting puts the latest timestamp first.
		return other.info.meta.timestamp.CompareTo(info.meta.timestamp);
	}

	public override string ToString()
	{
		return info.meta.ToString();
	}

	/// <summary>
	/// Hidden keeps the element's layout space, unlike Collapsed, so switching status doesn't shift
	/// the row.
	/// </summary>
	public Visibility visLocalStatus => (status == CrashDumpStatus.LocalOnly) ? Visibility.Visible : Visibility.Hidden;
	public Visibility visUploading => (status == CrashDumpStatus.Uploading) ? Visibility.Visible : Visibility.Hidden;
	public Visibility visComplete => (status == CrashDumpStatus.Uploaded) ? Visibility.Visible : Visibility.Hidden;

	private void ensureTooltip()
	{
		// Leaves an existing tooltip, such as the upload time, in place; only an empty one gets
		// the default text for the status.
		if(!string.IsNullOrEmpty(statusTooltip))
			return;
		statusTooltip = status switch
		{
			CrashDumpStatus.LocalOnly => "Saved to this computer",
			CrashDumpStatus.Uploading => "Uploading",
			CrashDumpStatus.Uploaded => "Uploaded to server",
			_ => string.Empty,
		};
	}

	private static string printTooltip(DateTime ts)
	{
		ts = ts.ToLocalTime();
		// The s format is sortable ISO 8601 in local time, yyyy-MM-ddTHH:mm:ss.
		string s = ts.ToString("s");
		return "Uploaded: " + s;
	}

	internal void setStatus(Dispatcher dispatcher, CrashDumpStatus s,
		DateTime? uploadedTimestamp = null)
	{
		status = s;
		if(uploadedTimestamp != null)
		{
			// Also records the time in info.
			info.uploaded = uploadedTimestamp;
			statusTooltip = printTooltip(uploadedTimestamp.Value);
		}
		else
			statusTooltip = string.Empty;
		ensureTooltip();
		// With no property name, every property, including the visibility flags, is refreshed.
		notifyChanged(dispatcher);
	}
}
