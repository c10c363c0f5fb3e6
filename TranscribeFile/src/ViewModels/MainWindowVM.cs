using System;
using System.Reflection;
using Microsoft.Win32;

namespace TranscribeFile.ViewModels {
	using EngineCommon;

	/// <summary>
	/// Lives as long as the main window's workflow: the window, and the registry key of this program.
	/// </summary>
	sealed class MainWindowVM: IDisposable {
		public MainWindowVM( MainWindow window ) {
			this.window = window;
			// Another version of the program starts with a clean key
			Version version = Assembly.GetExecutingAssembly().GetName().Version!;
			registryKey = WhisperRegistry.createSubKey( "TranscribeFile", version );
		}

		public MainWindow window { get; }
		public RegistryKey registryKey { get; }

		public bool showCancellationView( object? dataContext ) => window.showCancellationView( dataContext );

		public void Dispose() {
			registryKey.Dispose();
		}
	}
}
