using EngineCommon;
using EngineCommon.ViewModels;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Windows;

namespace Whisper.ViewModels {
	/// <summary> View model of the audio capture options. </summary>
	public sealed class CaptureOptionsVM : CaptureOptionsBase {
		/// <summary> Languages supported by <see cref="TranscribeEngine.whisper"/> model. </summary>
		public LanguageItem[] languageItems { get; private set; } = Array.Empty<LanguageItem>();
		/// <summary> Accessor. </summary>
		public LanguageItem? selectedLanguage { get; set; }

		/// <summary>
		/// Constant true, so visShowFilters is always Visible.
		/// </summary>
		private static readonly bool enableFiltersGui = true;

		public CaptureOptionsVM(RegistryKey? key = null, bool? fixedQualityMode = null) :
			base(key) {
			// Defaults set before load(), so registry values present there override them.
			captureLatency = CaptureOptions.defaultCaptureLatency.TotalSeconds;
			pastWindow = CaptureOptions.defaultPastWindow.TotalSeconds;
			temperature = CaptureOptions.defaultTemperature;
			liveFilters = new LiveTokensFilterVM(new LiveTokensFilterSource(registryKey, key));
			if (fixedQualityMode is null)
			{
				// Without a fixed mode the selector is shown and quality is the starting choice;
				// load() may change it.
				m_qualityMode = true;
				visModeSelector = Visibility.Visible;
			} else
			{
				m_qualityMode = fixedQualityMode.Value;
				// A fixed mode hides the selector, and load() keeps it.
				visModeSelector = Visibility.Collapsed;
			}
		}

		protected override void initializeExtra(TranscribeEngine engine) {
			languageItems = LanguageItem.supportedLanguages(engine.whisper);
			// Can be null when the engine lists no "en"; result() then sends the no-language id.
			selectedLanguage = Array.Find(languageItems, i => i.id == "en")!;
		}


		#region UI Mode selection
		/// <summary> True for the quality mode, false for the low latency mode </summary>
		private bool m_qualityMode;
		public bool modeLowLatency {
			get => !m_qualityMode;
			set {
				m_qualityMode = !value;
				// Both properties derive from one field, so each setter raises change notices for
				// both.
				NotifyOfPropertyChange(nameof(modeLowLatency));
				NotifyOfPropertyChange(nameof(modeQuality));
			}
		}
		public bool modeQuality {
			get => m_qualityMode;
			set {
				m_qualityMode = value;
				NotifyOfPropertyChange(nameof(modeQuality));
				NotifyOfPropertyChange(nameof(modeLowLatency));
			}
		}
		/// <summary> Whether to show the selector between <see cref="modeLowLatency"/> and <see cref="modeQuality"/>. </summary>
		public Visibility visModeSelector { get; }
		#endregion UI Mode selection
		#region Parameters

		/// <summary> See <see cref="CaptureOptions.captureLatency"/>, in seconds. </summary>
		public double captureLatency { get; set; }

		/// <summary> See <see cref="CaptureOptions.pastWindow"/>, in seconds. </summary>
		public double pastWindow { get; set; }

		/// <summary> See <see cref="CaptureOptions.temperature"/>, in [0..1] interval. </summary>
		public float temperature { get; set; }
		#endregion
		#region Filter Voodoo
		/// <summary> See <see cref="showFilters"/> </summary>
		private bool m_filters;
		/// <summary> UI element </summary>
		public LiveTokensFilterVM liveFilters { get; }
		/// <summary> Whether the filters GUI is available </summary>
		public Visibility visShowFilters => !enableFiltersGui ? Visibility.Collapsed : Visibility.Visible;
		/// <summary> To show or hide <see cref="LiveTokensFilterVM"/> panel (block of UI with check boxes) </summary>
		public bool showFilters {
			get => m_filters;
			set {
				m_filters = value;
				NotifyOfPropertyChange(nameof(visFilters));
			}
		}
		public Visibility visFilters => m_filters ? Visibility.Visible : Visibility.Collapsed;
		#endregion

		/// <summary> Assemble the capture options from these fields. </summary>
		public CaptureOptions result() {
			CaptureOptions ret = default;
			if (selectedCaptureSource == null)
				throw new ApplicationException();
			ret.deviceBackend = selectedCaptureSource.backend;
			ret.deviceEndpoint = selectedCaptureSource.endpoint;
			// A null selection yields the zero id, meaning automatic language detection.
			ret.language = new LanguageID(selectedLanguage?.id);
			// Seconds become TimeSpan ticks, e.g. 2 s gives 20,000,000.
			ret.captureLatency = TimeSpan.FromSeconds(captureLatency).Ticks;
			ret.temperature = temperature;
			ret.voiceDetectorThreshold = CaptureOptions.defaultVoiceThreshold;
			ret.voiceDetectorWindow = CaptureOptions.defaultVoiceDetectorWindow;
			if (m_qualityMode) {
				ret.pastWindow = TimeSpan.FromSeconds(pastWindow).Ticks;
			} else {
				Debug.Assert(m_qualityMode == false);
				// Low latency mode never includes past audio, regardless of the pastWindow value.
				ret.pastWindow = 0L;
			}
			return ret;
		}

		protected override string? validateExtra() {
			// Bounds are inclusive; result() does not recheck them.
			if (captureLatency < 0.33d || captureLatency > 5.0d)
				return "Capture latency must be in [ 0.33 .. 5 ] seconds interval";
			if (pastWindow < 0d || pastWindow > 15d)
				return "Past window must be in [ 0 .. 15 ] seconds interval";
			if (temperature < 0f || temperature > 1f)
				return "Sampling temperature must be in [ 0 .. 1 ] interval";
			return null;
		}

		protected override void save(RegistryKey key) {
			key.setBool("qualityMode", m_qualityMode);
			// With no selection "en" is saved, so a missing choice reloads as English.
			key.setLanguage(selectedLanguage?.id ?? "en");
			key.setDouble(nameof(captureLatency), captureLatency);
			key.setDouble(nameof(pastWindow), pastWindow);
			key.setSingle(nameof(temperature), temperature);
		}

		protected override void load(RegistryKey key) {
			// Each value is applied only when present, leaving constructor defaults otherwise; a
			// fixed mode is not replaced.
			if (visModeSelector == Visibility.Visible && key.getDword("qualityMode") is int dword)
				m_qualityMode = dword != 0;
			string? lang = key.getLanguage();
			if (lang != null) {
				// A saved language the current model does not support is ignored, keeping the
				// current selection.
				LanguageItem? li = Array.Find(languageItems, e => e.id == lang);
				if (li != null)
					selectedLanguage = li;
			}
			if (key.getDouble(nameof(captureLatency)) is double dbl)
				captureLatency = dbl;
			if (key.getDouble(nameof(pastWindow)) is double savedPastWindow)
				pastWindow = savedPastWindow;
			if (key.getSingle(nameof(temperature)) is float savedTemperature)
				temperature = savedTemperature;
		}

	}
}
