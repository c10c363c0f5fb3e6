using System;
using System.Windows.Threading;

namespace TranscribeFile.ViewModels {
	using EngineCommon.ViewModels;
	using Whisper.ViewModels;

	/// <summary>
	/// Progress of the batch job: its stage, a status line, the share of the whole job done, and the engine's
	/// view of the current file. fileStarting and the engine's callbacks come on the job thread.
	/// </summary>
	sealed class ProgressVM: PropertyChangedBase {
		public ProgressVM( Dispatcher dispatcher ) {
			fileProgress = new FileProgressVM( dispatcher );
		}

		public FileProgressVM fileProgress { get; }

		public eJobState state { get; private set; }
		public string status { get; private set; } = "";
		/// <summary>
		/// Fractions of the whole job, each file weighted by its duration.
		/// </summary>
		public TranscribeProgress progress { get; private set; } = TranscribeProgress.empty;

		public void jobStarting() {
			setState( eJobState.ListTracks, "Reading the input files…" );
			setProgress( TranscribeProgress.empty );
		}

		/// <summary>
		/// Closing the returned object ends the selection.
		/// </summary>
		public IDisposable selectTracks() {
			setState( eJobState.SelectTracks, "Select the audio streams to transcribe" );
			return new TracksSelected( this );
		}

		sealed class TracksSelected: IDisposable {
			public TracksSelected( ProgressVM owner ) {
				this.owner = owner;
			}

			readonly ProgressVM owner;

			public void Dispose() => owner.setState( eJobState.ListTracks, "" );
		}

		/// <param name="percentStart">Where the file starts in the job, from 0 to 1</param>
		/// <param name="percentLength">Its share of the job</param>
		public void fileStarting( double percentStart, double percentLength, string status ) {
			fileStart = percentStart;
			fileLength = percentLength;
			fileDuration = TimeSpan.Zero;
			setState( eJobState.Transcribe, status );
			setProgress( new TranscribeProgress( fileStart, fileStart ) );
		}

		public void onFileBegin( TimeSpan duration ) {
			fileDuration = duration;
		}

		public void onWindowBegin( TimeSpan begin, TimeSpan end ) {
			setProgress( new TranscribeProgress( jobFraction( begin ), jobFraction( end ) ) );
		}

		public void onWindowEnd( TimeSpan end ) {
			double completed = jobFraction( end );
			setProgress( new TranscribeProgress( completed, completed ) );
		}

		public void jobFinished() {
			setState( eJobState.Idle, "" );
			setProgress( TranscribeProgress.empty );
		}

		/// <summary>
		/// A window may end past the end of the file, so the file's part stops at its length.
		/// </summary>
		double jobFraction( TimeSpan time ) {
			double f = fileDuration > TimeSpan.Zero ? Math.Clamp( time / fileDuration, 0.0, 1.0 ) : 0.0;
			return fileStart + f * fileLength;
		}

		void setState( eJobState state, string status ) {
			this.state = state;
			this.status = status;
			NotifyOfPropertyChange( nameof( state ) );
			NotifyOfPropertyChange( nameof( status ) );
		}

		void setProgress( TranscribeProgress progress ) {
			this.progress = progress;
			NotifyOfPropertyChange( nameof( progress ) );
		}

		double fileStart, fileLength;
		TimeSpan fileDuration;
	}
}
