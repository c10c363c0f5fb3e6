using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace TranscribeFile.ViewModels {
	using EngineCommon;
	using EngineCommon.ViewModels;
	using Whisper;
	using Whisper.ViewModels;
	using Whisper.Views;

	/// <summary>
	/// View model for testing a Whisper model on one file; completes its task with file options on
	/// Next, null on Back, or cancellation.
	/// </summary>
	public sealed class TranscribeTestVM: TestBaseVM, iTranscribeVM, iOptionsOwner, IDisposable {
		const string valTranslate = "translate";
		readonly TranscribeEngine engine;
		readonly TestSink testSink;
		readonly IDisposable taskReg;
		readonly TaskCompletionSource<EngineFileOptions?> tcsResult = new TaskCompletionSource<EngineFileOptions?>();
		iOptionsWindow? optionsWindow;

		internal TranscribeTestVM( MainWindowVM owner, TranscribeEngine engine ): base( owner ) {
			this.engine = engine;
			testSink = new TestSink( window );
			languages = LanguageItem.supportedLanguages( engine.whisper );
			// A saved language this model lacks leaves no selection
			string lang = owner.registryKey.getLanguage() ?? "en";
			selectedLanguage = Array.Find( languages, l => l.id == lang );
			translate = owner.registryKey.getBool( valTranslate );
			taskReg = PendingTask.register( tcsResult );
		}

		internal Task<EngineFileOptions?> task => tcsResult.Task;

		public LanguageItem[] languages { get; }
		public LanguageItem? selectedLanguage { get; set; }
		public bool translate { get; set; }
		public TranscribeSinkVM sink => testSink;

		/// <summary>
		/// The chosen language and task over the saved file options. Only the test asks for the
		/// words that the filters drop, which its view can show struck out.
		/// </summary>
		internal InputFileOptions makeFileOptions( InputFileOptions file, bool isTest ) {
			file.task.language = selectedLanguage?.id;
			file.task.task = translate ? eTask.Translate : eTask.Transcribe;
			if ( isTest && file.tacticFlag( eTranscribeTactic.WordFilters ) ) file.tactic |= eTranscribeTactic.WordsUnfiltered;
			else file.tactic &= ~eTranscribeTactic.WordsUnfiltered;
			return file;
		}

		protected override void setCancelledResult() => tcsResult.TrySetCanceled();
		protected override void setBackResult() => tcsResult.TrySetResult( null );

		void iTranscribeVM.browseForAudio() => browseForAudio();

		async void iTranscribeVM.transcribeFile() {
			// A second press while the test runs cancels it
			if ( transcribeTask != null ) {
				cancelJob?.Cancel();
				cancelEnabled = false;
				NotifyOfPropertyChange( nameof( transcribeOrCancelEnabled ) );
				return;
			}

			string path = audioPath;
			if ( !File.Exists( path ) ) {
				MessageBox.Show( window, "The input audio file is missing", "Unable to transcribe", MessageBoxButton.OK, MessageBoxImage.Information );
				return;
			}

			OptionsModel options;
			try {
				// Values of an open options window are tried before they are saved
				options = optionsWindow?.currentOptions ?? OptionsModel.load( owner.registryKey );
			} catch ( Exception ex ) {
				reportTranscribeException( ex, "Unable to transcribe" );
				return;
			}
			InputFileOptions file = makeFileOptions( options.file, isTest: true );
			TranscribeOptions transcribeOptions = options.transcribe;
			// The view draws the words one by one
			transcribeOptions.wordTimestamps = true;
			RegistryExt.applyRegistryLoggingFlags( transcribeOptions );

			Preferences.saveTestAudio( owner.registryKey, path );
			savePreferences();

			var cts = new CancellationTokenSource();
			cancelJob = cts;
			testSink.cancel = cts.Token;
			testSink.segments.Clear();
			Task job = Task.Run( () => engine.whisper.transcribeFile( in file, path, testSink, transcribeOptions ) );
			transcribeTask = job;
			cancelEnabled = true;
			enableGui( false );

			Exception? failure = null;
			try {
				await job;
			} catch ( Exception ex ) {
				failure = ex;
			}
			cancelJob = null;
			transcribeTask = null;
			testSink.cancel = default;
			enableGui( true );
			// A failure after cancellation was asked for is the cancellation itself
			if ( failure != null && !cts.IsCancellationRequested ) reportTranscribeException( failure, "Unable to transcribe" );
			cts.Dispose();
		}

		void iTranscribeVM.advancedOptions() {
			if ( optionsWindow != null ) optionsWindow.bringToFront();
			else optionsWindow = TranscribeOptionsPopup.showDialog( window, owner.registryKey, this );
		}

		bool iOptionsOwner.transcribeEnabled => guiEnabled;
		void iOptionsOwner.optionsClosed() => optionsWindow = null;

		void iTranscribeVM.copyText( bool formatted, eCopySource what, TranscribedSegment? segment ) {
			string? text = formatted ? richText( what, segment ) : plainText( what, segment );
			// Nothing transcribed yet, or no segment under the menu
			if ( string.IsNullOrEmpty( text ) ) return;

			if ( !formatted ) Clipboard.SetText( text );
			else Clipboard.SetText( text, what == eCopySource.All ? TextDataFormat.Rtf : TextDataFormat.Html );
		}

		string? richText( eCopySource what, TranscribedSegment? segment ) {
			if ( what == eCopySource.All ) return testSink.makeRichText();
			if ( segment == null ) return null;
			if ( what == eCopySource.Window ) return testSink.makeHtmlForClipboard( segment.segment.windowIndex );
			return testSink.segmentHtmlForClipboard( segment );
		}

		/// <summary>
		/// One line per segment.
		/// </summary>
		string plainText( eCopySource what, TranscribedSegment? segment ) {
			var sb = new StringBuilder();
			foreach ( TranscribedSegment ts in testSink.segments ) {
				bool copy = what switch {
					eCopySource.All => true,
					eCopySource.Window => ts.segment.windowIndex == segment?.segment.windowIndex,
					_ => ts == segment,
				};
				if ( copy ) sb.AppendLine( ts.segment.segmentText.Trim() );
			}
			return sb.ToString();
		}

		void iTranscribeVM.actCancel() => actCancel();
		void iTranscribeVM.actBack() => actBack();

		async void iTranscribeVM.actNext() {
			// Options changed in a window still open apply to the batch too
			try {
				if ( optionsWindow is { changedMade: true } w ) w.saveCurrent();
			} catch ( Exception ex ) {
				reportTranscribeException( ex, "Unable to save the preferences" );
				return;
			}

			// Next during a test cancels it, and waits for it to end
			if ( cancelJob is { } cts ) {
				Task? t = transcribeTask;
				cts.Cancel();
				nextButtonEnabled = false;
				NotifyOfPropertyChange( nameof( nextButtonEnabled ) );
				await TranscribeFileUtils.ignoreFails( t );
			}

			savePreferences();
			tcsResult.TrySetResult( makeFileOptions( FileOptionsModel.load( owner.registryKey ), isTest: false ) );
		}

		protected override void savePreferences() {
			base.savePreferences();
			owner.registryKey.setLanguage( selectedLanguage?.id ?? "en" );
			owner.registryKey.setBool( valTranslate, translate );
		}

		public void Dispose() {
			taskReg.Dispose();
			optionsWindow?.Dispose();
			// Releases the engine's progress object of the test file
			testSink.fileProgress.setSource( null! );
		}

		/// <summary>
		/// The engine polls the token of the running test.
		/// </summary>
		sealed class TestSink: TranscribeSinkVM {
			public TestSink( Window window ): base( window ) { }

			public CancellationToken cancel;
			protected override CancellationToken cancelToken => cancel;
		}
	}
}
