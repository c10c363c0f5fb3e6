namespace Whisper {
	/// <summary> <see cref="TranscribeEngine.setupTaskSingleFile"/> options </summary>
	public struct InputFileOptions {
		/// <summary> Other <see cref="TranscribeOptions"/>. </summary>
		public TranscribeTask task;

		/// <summary> See <see cref="eTranscribeTactic"/> bit flags to modify task behavior. </summary>
		public eTranscribeTactic tactic;

		/// <summary> Test if the specified bit is set in <see cref="tactic"/>. </summary>
		public bool tacticFlag(eTranscribeTactic bit) => (tactic & bit) != 0;

		/// <summary> Whether <see cref="eTranscribeTactic.UseVoiceActivity"/> is set in <see cref="tactic"/>. </summary>
		public bool useVoiceActivity {
			// Read-only view over the tactic bit; change tactic to toggle it.
			get => tacticFlag(eTranscribeTactic.UseVoiceActivity);
		}

		/// <summary> eg 1/2.5 </summary>
		public float voiceThresholdSeek {
			// Shares the u8.8 encoding with GameChatOptions: 0 reads as 0.5, writes clamp to
			// 1..255.
			get => GameChatOptions.voiceThresholdFloat(m_voiceThresholdSeek);
			set => m_voiceThresholdSeek = GameChatOptions.voiceThresholdByte(value);
		}
		public float voiceThresholdFilter {
			get => GameChatOptions.voiceThresholdFloat(m_voiceThresholdFilter);
			set => m_voiceThresholdFilter = GameChatOptions.voiceThresholdByte(value);
		}
		/// <summary> Fixed point u8.8 thresholds. </summary>
		private byte m_voiceThresholdSeek;
		/// <summary>
		/// Default-initialized instances read 0.5 for both thresholds, unlike defaults() which sets
		/// 0.4.
		/// </summary>
		private byte m_voiceThresholdFilter;


		/// <summary> Silence to keep before voice activity. </summary>
		public byte silenceBefore;

		/// <summary> Silence to keep after voice activity. </summary>
		public byte silenceAfter;

		/// <summary> Clip silent periods to at most this length [ms] if they occur within a voice activity window. </summary>
		public ushort maxMidSilence;

		/// <summary> How many times to retry transcription with another sampling temperature. </summary>
		public byte maxTemporalRetries;
		/// <summary>
		/// Used only by defaults().
		/// </summary>
		internal const byte defaultTemporalRetries = 4;

		/// <summary> Rules to amend or suppress transcribed words. </summary>
		public Whisper.Capture.LiveTokensFilters wordFilters;

		/// <summary> Manual initializer, no arguments. </summary>
		public static InputFileOptions defaults() {
			// The property initializers below route through the byte encoding, so 0.4 is stored as
			// 102.
			return new InputFileOptions {
				task = TranscribeTask.defaults(),
				tactic = eTranscribeTactic.UseVoiceActivity | eTranscribeTactic.TemporalFallback | eTranscribeTactic.VadSegments | eTranscribeTactic.WordFilters,
				voiceThresholdSeek = 0.4f, voiceThresholdFilter = 0.4f,
				silenceBefore = 100, silenceAfter = 100, maxMidSilence = 1000,
				wordFilters = Whisper.Capture.LiveTokensDefaultFilter.defaultFilter.getFilters(),
				maxTemporalRetries = defaultTemporalRetries,
			};
		}

		/// <summary> Field-by-field comparison. Use instead of inherited .equals(object) virtual! </summary>
		public bool equals(in InputFileOptions that) {
			if (!task.equals(that.task)) return false;
			if (tactic != that.tactic) return false;
			// Compares stored bytes, so two floats rounding to the same 1/256 step count as equal.
			if (m_voiceThresholdSeek != that.m_voiceThresholdSeek) return false;
			if (m_voiceThresholdFilter != that.m_voiceThresholdFilter) return false;
			if (silenceBefore != that.silenceBefore) return false;
			if (silenceAfter != that.silenceAfter) return false;
			if (maxMidSilence != that.maxMidSilence) return false;
			if (maxTemporalRetries != that.maxTemporalRetries) return false;
			if (!wordFilters.equals(that.wordFilters)) return false;
			return true;
		}

		public string formatSummary(iWhisperTranscribe wt) {
			string language = task.language;
			// Any non-multilingual model gets the English summary regardless of the selected
			// language.
			if (!wt.getModelVersion().multilingual || language == "en")
				return "Transcribe English speech to text";
			else if (language == null) {
				return task.task == eTask.Transcribe ?
					"Detect spoken language and transcribe" : "Detect spoken language and translate to English";
			} else {
				string langName = wt.lookupLanguageName(language);
				return task.task == eTask.Transcribe ?
					$"Transcribe {langName} speech to text" : $"Translate {langName} speech to English text";
			}
		}
	}
}
