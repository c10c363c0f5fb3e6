/*
 * Progress contracts: the upload reports a completed fraction, while the view model also takes
 * status text, completion and failure, and exposes its UI dispatcher.
 */
using System;
using System.Windows.Threading;

namespace CrashUploader;

internal interface iUploadProgress
{
	/// <summary>
	/// completed is a fraction of the file; ProgressVM clamps it to 0..1.
	/// </summary>
	void setProgress(double completed);
}

internal interface iProgressVm: iUploadProgress
{
	void setStatus(string uploadStatus, bool undefined);
	void setCompleted(string status);
	void setFailed(Exception ex);
	Dispatcher dispatcher { get; }
}
