using System;
using System.IO;
using Microsoft.Win32;

namespace TranscribeFile.ViewModels {
	using EngineCommon;
	using EngineCommon.Views;

	/// <summary>
	/// What the Whisper and Voxtral test views share: the sample file, the skip flag, and which
	/// buttons are enabled while the test runs.
	/// </summary>
	public abstract class TestBaseVM: BackgroundJobVM {
		const string valSkip = "skipTest";

		internal TestBaseVM( MainWindowVM owner ): base( owner ) {
			audioPath = Preferences.loadTestAudio( owner.registryKey ) ?? "";
			skipThisStep = owner.registryKey.getBool( valSkip );
		}

		public string audioPath { get; set; }

		/// <summary>
		/// Go straight to the batch view next time, until a batch has run.
		/// </summary>
		public bool skipThisStep { get; set; }

		/// <summary>
		/// False while a test runs: everything but the transcribe/cancel, Next, Back and Cancel
		/// buttons is disabled.
		/// </summary>
		public bool guiEnabled { get; private set; } = true;

		/// <summary>
		/// While a test runs, whether the transcribe button may still cancel it.
		/// </summary>
		protected bool cancelEnabled;

		public bool transcribeOrCancelEnabled => guiEnabled || cancelEnabled;
		public string transcribeButtonText => guiEnabled ? "Transcribe" : "Cancel";

		public bool nextButtonEnabled { get; protected set; } = true;

		/// <summary>
		/// Raises every property, so values the derived view models set without a notice show too.
		/// </summary>
		protected void enableGui( bool enable ) {
			guiEnabled = enable;
			Refresh();
		}

		protected void browseForAudio() {
			var dlg = new OpenFileDialog();
			dlg.Title = "Sample audio file";
			dlg.Filter = InputFilesVM.fileDialogFilter;
			if ( File.Exists( audioPath ) ) dlg.FileName = audioPath;
			if ( dlg.ShowDialog( window ) != true ) return;

			audioPath = dlg.FileName;
			NotifyOfPropertyChange( nameof( audioPath ) );
		}

		protected void reportTranscribeException( Exception ex, string title ) {
			ViewUtils.reportFail( window, ex, title );
		}

		protected virtual void savePreferences() {
			owner.registryKey.setBool( valSkip, skipThisStep );
		}
	}
}
