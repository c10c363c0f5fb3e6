using System;
using System.IO;

namespace TranscribeFile.ViewModels {
	using EngineCommon.ViewModels;

	/// <summary>
	/// One input file in the list of the batch view. The job thread sets its state; WPF bindings take these
	/// change notices from any thread.
	/// </summary>
	sealed class InputFileVM: PropertyChangedBase {
		internal InputFileVM( InputFilesVM owner, string path ) {
			this.owner = owner;
			this.path = path;
		}

		readonly InputFilesVM owner;

		public string path { get; }
		public string name => Path.GetFileName( path );

		public eFileState state { get; private set; }
		/// <summary>
		/// Why the file failed, or the summary of its transcription.
		/// </summary>
		public string? message { get; private set; }

		public void setState( eFileState state, string? message ) {
			this.state = state;
			this.message = message;
			NotifyOfPropertyChange( nameof( state ) );
			NotifyOfPropertyChange( nameof( message ) );
		}

		public void setFailed( string what, Exception ex ) {
			setState( eFileState.Failed, what + "\n" + ex.Message.Trim() );
		}

		public void actRemove() {
			owner.collection.Remove( this );
		}
	}
}
