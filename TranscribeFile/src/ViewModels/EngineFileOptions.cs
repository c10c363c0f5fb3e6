namespace TranscribeFile.ViewModels {
	using Voxtral;
	using Whisper;

	/// <summary>
	/// The file options the test step accepted, for the model that the engine has loaded.
	/// </summary>
	public abstract class EngineFileOptions {
		public static implicit operator EngineFileOptions( InputFileOptions options ) => new WhisperOptions( options );
		public static implicit operator EngineFileOptions( VoxtralFileOptions options ) => new VoxtralOptions( options );
	}

	sealed class WhisperOptions: EngineFileOptions {
		public WhisperOptions( InputFileOptions options ) {
			this.options = options;
		}

		public InputFileOptions options;
	}

	sealed class VoxtralOptions: EngineFileOptions {
		public VoxtralOptions( VoxtralFileOptions options ) {
			this.options = options;
		}

		public VoxtralFileOptions options;
	}

	/// <summary>
	/// What a batch job prepares once and passes to the transcription of every file.
	/// </summary>
	interface iEngineOptions { }
}
