using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;

namespace TranscribeFile.ViewModels {
	using EngineCommon;
	using EngineCommon.ViewModels;
	using EngineCommon.Views;

	/// <summary>
	/// The batch view: transcribes the listed files into text files, until the user goes back or quits.
	/// The task completes with true when some job transcribed files, on Back; it is cancelled on Cancel.
	/// </summary>
	sealed class TranscribeVM: BackgroundJobVM, IDisposable {
		public TranscribeVM( MainWindowVM owner, TranscribeEngine transcribe, EngineFileOptions fileOptions ): base( owner ) {
			this.transcribe = transcribe;
			this.fileOptions = fileOptions;
			progress = new ProgressVM( owner.window.Dispatcher );
			taskReg = PendingTask.register( tcsResult );
		}

		public Task<bool> task => tcsResult.Task;
		readonly TaskCompletionSource<bool> tcsResult = new TaskCompletionSource<bool>();
		readonly IDisposable taskReg;
		bool transcribed;

		public readonly TranscribeEngine transcribe;
		public readonly EngineFileOptions fileOptions;

		public InputFilesVM inputFiles { get; } = new InputFilesVM();
		public TextDestinationItem selectedOutputFormat { get; set; } = TextDestinationItem.supportedFormats[ 0 ];
		/// <summary>
		/// False to write each text beside its input.
		/// </summary>
		public bool specifiedOutput {
			get => m_specifiedOutput;
			set {
				m_specifiedOutput = value;
				NotifyOfPropertyChange();
			}
		}
		bool m_specifiedOutput;
		public string outputFolder { get; set; } = "";
		public ProgressVM progress { get; }

		/// <summary>
		/// False while a job runs.
		/// </summary>
		public bool idle => cancelJob == null;

		public async void actTranscribe() {
			if ( cancelJob != null ) return;
			if ( inputFiles.collection.Count == 0 ) {
				MessageBox.Show( window, "Please add the audio files to transcribe.", BatchJob.title, MessageBoxButton.OK, MessageBoxImage.Information );
				return;
			}

			using BatchJob job = transcribe.isWhisper ? new WhisperBatchJob( this ) : new VoxtralBatchJob( this );
			string? error = job.validateInputs();
			if ( error != null ) {
				MessageBox.Show( window, error, BatchJob.title, MessageBoxButton.OK, MessageBoxImage.Warning );
				return;
			}

			var names = new OutputTextNames( job.outputFolder, selectedOutputFormat.fileExtension );
			var cts = new CancellationTokenSource();
			cancelJob = cts;
			Task<JobResult> jobTask = job.runJob( names, cts.Token );
			transcribeTask = jobTask;
			NotifyOfPropertyChange( nameof( idle ) );
			try {
				JobResult result = await jobTask;
				transcribed = true;
				if ( !cts.IsCancellationRequested )
					MessageBox.Show( window, result.summary(), BatchJob.title, MessageBoxButton.OK, MessageBoxImage.Information );
			} catch ( Exception ex ) {
				// A job the user cancelled, with the button or the stream-selection dialog, fails as it should; that's no news
				if ( !cts.IsCancellationRequested && ex is not OperationCanceledException )
					ViewUtils.reportFail( window, ex, "Unable to transcribe" );
			} finally {
				cancelJob = null;
				transcribeTask = null;
				cts.Dispose();
				progress.jobFinished();
				NotifyOfPropertyChange( nameof( idle ) );
			}
		}

		public void browseAudioFile() {
			var dlg = new OpenFileDialog();
			dlg.Title = "Add audio files";
			dlg.Filter = InputFilesVM.fileDialogFilter;
			dlg.Multiselect = true;
			if ( dlg.ShowDialog( window ) == true ) inputFiles.add( dlg.FileNames );
		}

		public void browseAudioFolder() {
			var dlg = new OpenFolderDialog();
			dlg.Title = "Add the audio files of a folder";
			if ( dlg.ShowDialog( window ) == true ) inputFiles.addFolder( dlg.FolderName );
		}

		public void browseOutputFolder() {
			var dlg = new OpenFolderDialog();
			dlg.Title = "Output folder";
			if ( specifiedOutput ) dlg.InitialDirectory = outputFolder;
			if ( dlg.ShowDialog( window ) != true ) return;

			outputFolder = dlg.FolderName;
			NotifyOfPropertyChange( nameof( outputFolder ) );
			specifiedOutput = true;
		}

		protected override void setCancelledResult() => tcsResult.TrySetCanceled();
		protected override void setBackResult() => tcsResult.TrySetResult( transcribed );

		public void Dispose() {
			taskReg.Dispose();
			// Releases the engine's progress object of the last file
			progress.fileProgress.setSource( null! );
		}
	}
}
