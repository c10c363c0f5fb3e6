namespace Whisper {
	/// <summary> Spoken language and task of a transcription; part of <see cref="InputFileOptions"/>. </summary>
	public struct TranscribeTask {
		/// <summary> Packed ISO-639-1 code, 0 to detect the language. </summary>
		private LanguageID m_language;

		/// <summary> Transcribe, or translate to English. </summary>
		public eTask task;

		/// <summary> Language code such as "en", or null to detect the spoken language. </summary>
		public string? language {
			readonly get => m_language.ToString();
			set => m_language = new LanguageID(value);
		}

		/// <summary> Detect the language and transcribe. </summary>
		public static TranscribeTask defaults() => new TranscribeTask { language = null, task = eTask.Transcribe };

		public readonly bool equals(in TranscribeTask that) => language == that.language && task == that.task;
	}
}
