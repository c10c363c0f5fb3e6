using System;
using System.ComponentModel;

namespace Whisper.ViewModels;

/// <summary>
/// Progress through a file as fractions of its duration: completed ends at the last finished
/// window, pending at the end of the window in work, so it includes completed.
/// </summary>
public sealed class TranscribeProgress
{
	public static readonly TranscribeProgress empty = new TranscribeProgress( 0, 0 );

	public double completed { get; }

	public double pending { get; }

	public TranscribeProgress( double completed, double pending )
	{
		this.completed = completed;
		this.pending = pending;
	}
}

/// <summary>
/// Change notifications of a text sink, and the progress the engine reports through
/// iTextProgressSink.
/// </summary>
public abstract class TextSinkProgress : INotifyPropertyChanged, iTextProgressSink
{
	protected PropertyChangedEventHandler? propertyChangedHandler;

	public event PropertyChangedEventHandler? PropertyChanged
	{
		add => propertyChangedHandler += value;
		remove => propertyChangedHandler -= value;
	}

	protected virtual void notifyChanged( PropertyChangedEventArgs eventArgs )
		=> propertyChangedHandler?.Invoke( this, eventArgs );

	protected abstract bool checkAccess();

	protected readonly object syncRoot = new object();

	public TranscribeProgress progress { get; private set; } = TranscribeProgress.empty;

	private TimeSpan duration;

	/// <summary>
	/// The last window may end past the end of the file, so fractions stop at 1.
	/// </summary>
	private double fraction( TimeSpan time )
		=> duration > TimeSpan.Zero ? Math.Clamp( time / duration, 0.0, 1.0 ) : 0.0;

	private void setProgress( TimeSpan completed, TimeSpan pending )
	{
		progress = new TranscribeProgress( fraction( completed ), fraction( pending ) );
		if( propertyChangedHandler != null )
			notifyChanged( new PropertyChangedEventArgs( nameof( progress ) ) );
	}

	void iTextProgressSink.onFileBegin( TimeSpan duration )
	{
		this.duration = duration;
		setProgress( TimeSpan.Zero, TimeSpan.Zero );
	}

	void iTextProgressSink.onWindowBegin( TimeSpan begin, TimeSpan end ) => setProgress( begin, end );

	void iTextProgressSink.onWindowEnd( TimeSpan end ) => setProgress( end, end );
}
