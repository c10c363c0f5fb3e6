/*
 * Base for text sinks whose producers run off the UI thread. Property change events and new
 * segment batches are routed through the dispatcher. File progress is shown through a view model
 * bound to the same dispatcher.
 */
using EngineCommon.Progress;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Threading;
using Whisper.Capture;

namespace Whisper.ViewModels;

public abstract class TextSinkThreading<T> : TextSinkBase<T> where T : class
	{
	public FileProgressVM fileProgress { get; }

	private readonly Dispatcher dispatcher;
	private readonly Action<IReadOnlyList<T>> pfnAddSegments;

	public TextSinkThreading (Dispatcher dispatcher)
		{
		this.dispatcher = dispatcher;
		pfnAddSegments = addSegments;
		fileProgress = new FileProgressVM (dispatcher);
		}

	protected sealed override void notifyChanged (PropertyChangedEventArgs eventArgs)
		{
		if (propertyChangedHandler is PropertyChangedEventHandler del) {
			// Raised inline on the dispatcher thread, otherwise queued without waiting.
			if (dispatcher.CheckAccess())
				del.Invoke (this, eventArgs);
			else
				dispatcher.BeginInvoke (del, this, eventArgs);
			}
		}

	protected sealed override bool checkAccess() => dispatcher.CheckAccess();
	/// <summary>
	/// Invoke blocks the calling thread until the segments have been added on the dispatcher
	/// thread.
	/// </summary>
	protected sealed override void addNewSegments (IReadOnlyList<T> newSegments) => dispatcher.Invoke (pfnAddSegments, newSegments);
	protected override void setFileProgress (iFileProgress progress) => fileProgress.setSource (progress);
	}
