/*
 * Progress view model for the upload: status text and two visibility flags, plus a progress value
 * stored as a 16-bit fraction. Its methods are reachable only through iProgressVm and
 * iUploadProgress, and each raises PropertyChanged on the UI dispatcher.
 */
using System.Windows.Threading;
using System.Windows;
using System;
using System.ComponentModel;

namespace CrashUploader.ViewModels;

public sealed class ProgressVM: PropertyChangedBase, iProgressVm, iUploadProgress
{
	public Visibility visStatus { get; private set; } = Visibility.Collapsed;
	public Visibility visProgress { get; private set; } = Visibility.Collapsed;
	public string uploadStatus { get; private set; } = string.Empty;
	public bool undefined { get; private set; } = true;

	private ushort m_progressValue;
	/// <summary>
	/// Maps 0..65535 back to 0..1.
	/// </summary>
	public double progressValue => (1.0 / 65535.0) * m_progressValue;
	public Dispatcher dispatcher { get; }

	internal ProgressVM(Dispatcher dispatcher)
	{
		this.dispatcher = dispatcher;
	}

	void iProgressVm.setStatus(string uploadStatus, bool undefined)
	{
		visStatus = Visibility.Visible;
		visProgress = Visibility.Visible;
		this.uploadStatus = uploadStatus;
		this.undefined = undefined;
		// Each new status starts from zero progress.
		m_progressValue = 0;
		notifyChanged(dispatcher);
	}

	void iUploadProgress.setProgress(double completed)
	{
		// Scales to 0..65535, e.g. 0.25 gives 16383.75, rounded to 16384; values outside 0..1 are
		// clamped.
		long n = checked((long)Math.Round(completed * 65535.0));
		n = Math.Max(n, 0);
		n = Math.Min(n, 65535);
		m_progressValue = checked((ushort)n);
		// Only progressValue is reported, avoiding a full refresh on each update.
		notifyChanged(dispatcher, pceaProgress);
	}

	private readonly PropertyChangedEventArgs pceaProgress = new PropertyChangedEventArgs(
		nameof(progressValue));

	/// <summary>
	/// Hides the progress bar, leaving the status text as the final message.
	/// </summary>
	private void setCompleted(string status)
	{
		visStatus = Visibility.Visible;
		visProgress = Visibility.Collapsed;
		m_progressValue = 0;
		uploadStatus = status;
		notifyChanged(dispatcher);
	}

	void iProgressVm.setCompleted(string status)
	{
		setCompleted(status);
	}

	void iProgressVm.setFailed(Exception ex)
	{
		// A failure shows the exception's trimmed message as the final status.
		setCompleted(ex.Message.Trim());
	}
}
