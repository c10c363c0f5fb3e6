/*
 * Transcribes a fixed list of input files on a dedicated thread and reports each file's state and
 * the overall progress to the view models. runJob starts the thread, and threadLaunch completes
 * the returned task. threadMain first probes each file for its audio tracks and duration, asks the
 * user on the UI thread to pick a stream where a file has several, and then transcribes the
 * decoded files in order. Subclasses implement transcribeFile; it reads the chosen stream through
 * selectAudioTrack, writes to destination and drives the progress callbacks, which throw on
 * cancellation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace TranscribeFile.ViewModels {
	using EngineCommon;
	using EngineCommon.Audio;

	// this performs background transcription of >=1 input files
	abstract partial class BatchJob: IDisposable, Whisper.iTextProgressSink {
		/// <summary>
		/// Copies the needed settings from the view model, including an array snapshot of the input
		/// list, so the inputs stay fixed while the job runs.
		/// </summary>
		public BatchJob( TranscribeVM vm ) {
			owner = vm.owner;

			transcribe = vm.transcribe;
			fileOptions = vm.fileOptions;
			inputFiles = vm.inputFiles.collection.ToArray();
			outputFormat = vm.selectedOutputFormat;

			// null means no output folder was specified; validateInputs then skips the folder
			// checks.
			if ( vm.specifiedOutput ) outputFolder = vm.outputFolder;
			else outputFolder = null;

			progress = vm.progress;
		}

		/// <summary>
		/// Returns null when the job can start, otherwise a message for the user. Missing names are
		/// compared without case, so a missing a\x.wav and b\X.WAV count once and give the
		/// single-file message.
		/// </summary>
		public string validateInputs() {
			// check inputs exist
			HashSet<string> missingInputs = null;

			foreach ( var inputFile in inputFiles ) {
				if ( File.Exists( inputFile.path ) ) continue;

				if ( missingInputs == null ) missingInputs = new HashSet<string>( StringComparer.OrdinalIgnoreCase );

				missingInputs.Add( Path.GetFileName( inputFile.path ) );
			}

			if ( missingInputs != null ) {
				int count = missingInputs.Count;

				if ( count == 1 ) return "The input file is missing:\n" + missingInputs.First();

				var missing = new StringBuilder();
				missing.AppendFormat( "{0} input files are missing:", count );

				foreach ( string file in missingInputs ) {
					missing.Append( "\n" );
					missing.Append( file );
				}

				return missing.ToString();
			}

			// check output folder
			if ( outputFolder == null ) return null;

			if ( String.IsNullOrWhiteSpace( outputFolder ) ) return "Please specify an output folder";

			if ( Directory.Exists( outputFolder ) ) return null;

			// A folder that doesn't exist yet is created here, so passing validation can change
			// the disk.
			try {
				Directory.CreateDirectory( outputFolder );
			} catch ( Exception ex ) {
				return "Unable to create the output folder.\n" + ex.Message.Trim();
			}

			return null;
		}

		// if not null, override the text destination
		protected iTextDestination destination { get; private set; }

		/// <summary>
		/// Marks every input Pending, then runs threadMain on a new thread; threadLaunch completes
		/// the returned task with the result or the exception.
		/// </summary>
		public Task<JobResult> runJob( OutputTextNames names, CancellationToken cancelToken ) {
			foreach ( var inputFile in inputFiles ) inputFile.setState( eFileState.Pending, null );

			progress.jobStarting();

			// create a thread and allow it to assign completionSource
			var args = new ThreadArgs( names, cancelToken );
			var thread = new Thread( threadLaunch ) { Name = "Batch Transcribe" };
			thread.Start( args );

			return args.task;
		}

		/// <summary>
		/// cancelJob holds the caller's token only while this thread runs. On failure, files still
		/// Pending get the exception message, and files already Completed or Failed keep their
		/// state.
		/// </summary>
		void threadLaunch( object obj ) {
			var args = (ThreadArgs)obj;

			try {
				this.cancelJob = args.cancelToken;
				args.completionSource.SetResult( threadMain( args.names ) );
			} catch ( Exception ex ) {
				string message = ex.Message.Trim();

				foreach ( var inputFile in inputFiles ) {
					if ( inputFile.state != eFileState.Pending ) continue;

					inputFile.setState( eFileState.Failed, message );
				}

				args.completionSource.SetException( ex );
			} finally {
				this.cancelJob = CancellationToken.None;
			}
		}

		sealed class ThreadArgs {
			public ThreadArgs( OutputTextNames names, CancellationToken cancelToken ) {
				this.names = names;
				this.cancelToken = cancelToken;
			}

			public readonly OutputTextNames names;
			public readonly CancellationToken cancelToken;
			public readonly TaskCompletionSource<JobResult> completionSource = new TaskCompletionSource<JobResult>();

			public Task<JobResult> task => completionSource.Task;
		}

		/// <summary>
		/// Read by throwWhenCancelled and by the catch filter in threadMain; None outside a running
		/// job.
		/// </summary>
		protected CancellationToken cancelJob { get; private set; } = CancellationToken.None;

		protected void throwWhenCancelled() {
			cancelJob.ThrowIfCancellationRequested();
		}

		public void Dispose() { }

		/// <summary>
		/// The first pass probes each file and marks it Failed when it has no tracks or can't be
		/// probed. The second pass transcribes only the decoded files, in input order.
		/// </summary>
		JobResult threadMain( OutputTextNames names ) {
			var stopwatch = Stopwatch.StartNew();
			var fileStopwatch = new Stopwatch();

			var result = new JobResult();
			result.inputs = inputFiles.Length;

			// which stream to transcribe in each input file; -1 to defer until the file is decoded
			var selectedStreams = new int[inputFiles.Length];
			selectedStreams.AsSpan().Fill( -1 );

			var decoded = new List<PendingInput>( inputFiles.Length );
			var totalDuration = TimeSpan.Zero;
			List<PendingStreamItem> pendingStreams = null;

			for ( int fi = 0; fi < inputFiles.Length; ++fi ) {
				throwWhenCancelled();

				var file = inputFiles[fi];

				try {
					var tracks = transcribe.audioFileInfo( file.path, out var duration );
					if ( tracks.Length == 0 ) {
						file.setState( eFileState.Failed, "The input file does not have any audio tracks" );
						continue;
					}

					// Records where this file starts on the job's combined timeline and adds its
					// duration to totalDuration.
					decoded.Add( new PendingInput( fi, duration, ref totalDuration ) );

					if ( tracks.Length == 1 ) {
						selectedStreams[fi] = tracks[0].stream;
						continue;
					}

					pendingStreams ??= new List<PendingStreamItem>();
					pendingStreams.Add( new PendingStreamItem( file, fi, tracks ) );
				} catch ( Exception ex ) {
					file.setFailed( "Unable to decode audio file", ex );
				}
			}

			// Throwing lets threadLaunch mark the decoded files, still Pending, as failed and
			// fault the task.
			if ( decoded.Count == 0 ) throw new ArgumentException( "Unable to decode any of the input audio tracks" );
			result.decoded = decoded.Count;

			if ( pendingStreams != null ) {
				// don't count the user's decision time in the elapsed duration
				stopwatch.Stop();

				var streams = streamSelectionPopup( pendingStreams );
				// Each answer from the popup is stored in the slot given by the item's rsi.
				for ( int si = 0; si < pendingStreams.Count; ++si ) selectedStreams[pendingStreams[si].rsi] = streams[si];

				stopwatch.Start();
			}

			var engineOptions = createEngineOptions();

			// convert % durations to 1/ticks
			var perTicks = 1.0 / totalDuration.Ticks;

			var status = new StringBuilder();
			for ( int pi = 0; pi < decoded.Count; ++pi ) {
				throwWhenCancelled();

				int fileIndex = decoded[pi].inputIndex;
				var file = inputFiles[fileIndex];
				string filename = Path.GetFileName( file.path );

				status.Clear();
				status.Append( "Transcribing " );
				status.Append( filename );
				status.Append( "…" );

				double percentStart = decoded[pi].start.Ticks * perTicks;
				double percentLength = decoded[pi].length.Ticks * perTicks;
				progress.fileStarting( percentStart, percentLength, status.ToString() );

				try {
					fileStopwatch.Restart();

					// selectAudioTrack compares tracks against this value while transcribeFile
					// runs.
					streamIndex = selectedStreams[fileIndex];

					string targetName = names.textPath( file.path );
					using ( var target = outputFormat.createFile( targetName ) ) {
						// destination points at the open output file only during transcribeFile;
						// finally clears it.
						destination = target;
						transcribeFile( file.path, engineOptions );

						fileStopwatch.Stop();

						++result.transcribed;

						// onFileBegin set this during transcribeFile.
						var span = currentFileDuration;
						result.totalAudio += span;

						status.Clear();
						status.Append( "Audio duration: " );
						status.Append( SharedUtils.print( span ) );
						status.AppendLine();

						status.Append( "Relative speed: " );
						TranscribeFileUtils.appendSpeedRatio( status, span, fileStopwatch.Elapsed );

						file.setState( eFileState.Completed, status.ToString() );
					}
				} catch ( Exception ex ) when ( !cancelJob.IsCancellationRequested ) {
					// One file failing is recorded and the loop moves on to the next file; a
					// cancelled job fails as a whole, even in its last file.
					file.setFailed( "Unable to transcribe", ex );
				} finally {
					destination = null;
					streamIndex = -1;
				}
			}

			// If every file failed, the whole job faults instead of returning an empty result.
			if ( result.transcribed == 0 ) throw new ApplicationException( "Unable to transcribe any of the input audio files" );

			stopwatch.Stop();
			result.elapsed = stopwatch.Elapsed;

			return result;
		}

		readonly struct PendingInput {
			public PendingInput( int inputIndex, TimeSpan length, ref TimeSpan totalDuration ) {
				this.inputIndex = inputIndex;
				start = totalDuration;
				this.length = length;
				totalDuration += length;
			}

			public readonly TimeSpan start;
			public readonly TimeSpan length;
			public readonly int inputIndex;
		}

		/// <summary>
		/// Runs the dialog on the UI thread and blocks this worker until it closes;
		/// progress.selectTracks stays in effect while the dialog is open. A dismissed dialog
		/// yields null, which becomes an OperationCanceledException and faults the job.
		/// </summary>
		int[] streamSelectionPopup( IReadOnlyList<PendingStreamItem> list ) {
			var vm = StreamSelectionVM.create( list, inputFiles.Length );

			var result = owner.window.Dispatcher.Invoke( () => {
				using ( progress.selectTracks() )
					return Views.StreamSelectionPopup.show( owner.window, vm );
			} );

			return result ?? throw new OperationCanceledException();
		}

		/// <summary>
		/// Returns the array index of the track whose stream number equals the one chosen for the
		/// current file, or -1 when none matches.
		/// </summary>
		protected int selectAudioTrack( iAudioTrack[] tracks ) {
			throwWhenCancelled();

			for ( int ti = 0; ti < tracks.Length; ++ti ) if ( tracks[ti].stream == streamIndex ) return ti;

			return -1;
		}

		/// <summary>
		/// Each progress callback checks cancellation first, so a cancelled job stops at the
		/// engine's next callback.
		/// </summary>
		protected void onFileBegin( TimeSpan duration ) {
			throwWhenCancelled();

			currentFileDuration = duration;
			progress.onFileBegin( duration );
		}

		void Whisper.iTextProgressSink.onFileBegin( TimeSpan duration ) => onFileBegin( duration );

		protected void onWindowBegin( TimeSpan begin, TimeSpan end ) {
			throwWhenCancelled();
			progress.onWindowBegin( begin, end );
		}

		void Whisper.iTextProgressSink.onWindowBegin( TimeSpan begin, TimeSpan end ) => onWindowBegin( begin, end );

		void Whisper.iTextProgressSink.onWindowEnd( TimeSpan end ) {
			throwWhenCancelled();
			progress.onWindowEnd( end );
		}

		/// <summary>
		/// Transcribes one file into destination; an exception fails only that file unless the job
		/// was cancelled.
		/// </summary>
		protected abstract void transcribeFile( string path, iEngineOptions optionsOrNull );
		/// <summary>
		/// Called once per job, after stream selection; its value is passed to every transcribeFile
		/// call.
		/// </summary>
		protected virtual iEngineOptions createEngineOptions() => null;

		protected readonly MainWindowVM owner;
		protected readonly TranscribeEngine transcribe;
		protected readonly EngineFileOptions fileOptions;
		private readonly InputFileVM[] inputFiles;

		protected readonly TextDestinationItem outputFormat;
		public readonly string outputFolder;
		protected readonly ProgressVM progress;

		/// <summary>
		/// Caption for this job's message boxes, also used by BackgroundJobVM.
		/// </summary>
		public const string title = "Transcribe Files";

		/// <summary>
		/// Reset to -1 after each file.
		/// </summary>
		int streamIndex = -1;
		TimeSpan currentFileDuration = TimeSpan.Zero;
	}
}
