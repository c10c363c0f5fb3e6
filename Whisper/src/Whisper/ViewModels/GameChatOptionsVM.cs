/*
 * View model for live chat transcription settings: capture device, language, translation, voice
 * detection threshold, duration limits in seconds, and token filters. The constructor asks the
 * transcriber for capture sources, the model's multilingual flag and the supported languages,
 * picks defaults, then load overrides them from the "ChatOptions" registry subkey of either a
 * custom key or the shared WhisperRegistry key. save writes durations back as whole milliseconds.
 * validate checks ranges, and result validates before packing everything into an sGameChatOptions
 * wrapped in GameChatOptions.
 */
using System;
using System.Linq;
using System.Windows;
using EngineCommon;

namespace Whisper.ViewModels
{
	public sealed class GameChatOptionsVM : EngineCommon.ViewModels.PropertyChangedBase
	{
		private readonly iWhisperTranscribe whisper;
		private readonly bool multilingual;
		private readonly Microsoft.Win32.RegistryKey customKey;

		/// <summary>
		/// Replaced by the constructor and by refreshSources.
		/// </summary>
		public EngineCommon.CaptureSourceItem[] captureSources { get; private set; } = Array.Empty<EngineCommon.CaptureSourceItem>();

		/// <summary>
		/// Defaults in seconds; load replaces them from millisecond registry values.
		/// </summary>
		public float voiceDetectionThreshold { get; set; } = 0.5f;
		public double minimumDuration { get; set; } = 2;
		public double maximumDuration { get; set; } = 15;
		public double pastBuffer { get; set; } = 0.5;
		public double maxStartSilence { get; set; } = 1;
		public double maxMidSilence { get; set; } = 1.5;

		private LanguageItem m_selectedLanguage;
		private readonly LiveTokensFilterSource filterSource;
		private bool m_useFilters = true;

		/// <summary>
		/// Subkey name, also passed to LiveTokensFilterSource so the filters are stored alongside
		/// these options.
		/// </summary>
		internal const string registryKey = "ChatOptions";

		public GameChatOptionsVM( iWhisperTranscribe whisper, Microsoft.Win32.RegistryKey customKey = null )
		{
			this.whisper = whisper;
			this.customKey = customKey;
			captureSources = whisper.captureSources();
			// Prefers a device with the Communications role, otherwise the first one; stays null
			// if there are no devices.
			selectedCaptureSource = captureSources.FirstOrDefault( ( i ) => ( i.role & EngineCommon.Audio.CaptureDeviceRole.Communications ) != 0 ) ?? captureSources.FirstOrDefault();
			multilingual = whisper.getModelVersion().multilingual;
			languageItems = LanguageItem.supportedLanguages( whisper );
			// English by default; null if the model lists no "en".
			selectedLanguage = languageItems.FirstOrDefault( ( i ) => i.id == "en" );
			filterSource = new LiveTokensFilterSource( registryKey, customKey );

			// Filters are read before load runs, independently of the useFilters flag.
			liveFilters = new( filterSource.getFilters() );

			load();
			updatedLanguage( selectedLanguage );
		}

		public EngineCommon.CaptureSourceItem selectedCaptureSource { get; set; }
		/// <summary>
		/// Reselects the same endpoint if it is still present, otherwise a Communications device,
		/// otherwise the first. With an empty list the old selection is kept even though it is no
		/// longer listed.
		/// </summary>
		public void refreshSources()
		{
			captureSources = whisper.captureSources();
			if ( captureSources.Length != 0 )
			{
				// try to keep selection
				if ( selectedCaptureSource?.endpoint is string sel )
					selectedCaptureSource = captureSources.FirstOrDefault( ( i ) => i.endpoint == sel );
				// reset
				selectedCaptureSource ??= captureSources.FirstOrDefault( ( i ) => ( i.role & EngineCommon.Audio.CaptureDeviceRole.Communications ) != 0 );
				// but fallback to very first option anyway
				selectedCaptureSource ??= captureSources.First();
			}
			NotifyOfPropertyChange( nameof( captureSources ) );
			NotifyOfPropertyChange( nameof( selectedCaptureSource ) );
		}

		public LanguageItem[] languageItems { get; }
		/// <summary>
		/// Setting this always runs updatedLanguage, which keeps translateEnabled consistent with
		/// the language.
		/// </summary>
		public LanguageItem selectedLanguage
		{
			get => m_selectedLanguage;
			set
			{
				m_selectedLanguage = value;
				// single updated call for any source
				updatedLanguage( value );
			}
		}

		private void updatedLanguage( LanguageItem item )
		{
			// A null item has a null id, which is not "en", so no selection also enables
			// translation.
			bool enableTranslation = item?.id != "en";
			if ( enableTranslation == translateEnabled ) // no change, no update needed
				return;

			translateEnabled = enableTranslation;
			NotifyOfPropertyChange( nameof( translateEnabled ) );
		}

		public Visibility visTranslate => multilingual ? Visibility.Visible : Visibility.Collapsed;
		public bool translateEnabled { get; private set; }
		/// <summary>
		/// Only has an effect when the model is multilingual; save and result ignore it otherwise.
		/// </summary>
		public bool translateChecked { get; set; }

		public bool useFilters
		{
			get => m_useFilters;
			set
			{
				m_useFilters = value;
				NotifyOfPropertyChange( nameof( useFilters ) );
			}
		}

		public LiveTokensFilterVM liveFilters { get; }

		public void load()
		{
			// A missing subkey leaves the constructor's defaults in place.
			using var key = ( customKey ?? EngineCommon.WhisperRegistry.key ).OpenSubKey( registryKey, writable: false );
			if ( key == null )
				return;


			// The device is restored only when both backend and endpoint are stored and a current
			// source matches both; otherwise the default device stays.
			if ( EngineCommon.RegistryExt.getDword( key, "captureBackend" ) is int captureBackend )
			{
				if ( EngineCommon.RegistryExt.getString( key, "captureEndpoint" ) is string endpoint )
				{
					if ( captureSources.FirstOrDefault( ( e ) => (int)e.backend == captureBackend && e.endpoint == endpoint )
						is EngineCommon.CaptureSourceItem item )
						selectedCaptureSource = item;
				}
			}

			if ( EngineCommon.RegistryExt.getLanguage( key ) is string lang )
			{
				// A stored language the model doesn't support is ignored.
				if ( languageItems.FirstOrDefault( ( e ) => e.id == lang ) is LanguageItem item )
					selectedLanguage = item;
			}

			if ( multilingual && EngineCommon.RegistryExt.getBool( key, "translate" ) )
				translateChecked = true;

			// Stored as a byte; the checked cast throws OverflowException for values above 255.
			if ( EngineCommon.RegistryExt.getDword( key, "voiceDetectionThreshold" ) is int vadThreshold )
				voiceDetectionThreshold = GameChatOptions.voiceThresholdFloat( checked( (byte)vadThreshold ) );

			// milliseconds, default = 2000 ms
			if ( EngineCommon.RegistryExt.getDword( key, "minimumDuration" ) is int minDuration )
				minimumDuration = minDuration / 1000.0;

			// milliseconds, default = 15000 ms
			if ( EngineCommon.RegistryExt.getDword( key, "maximumDuration" ) is int maxDuration )
				maximumDuration = maxDuration / 1000.0;

			// milliseconds, default = 500 ms
			if ( EngineCommon.RegistryExt.getDword( key, "pastBuffer" ) is int pastMs )
				pastBuffer = pastMs / 1000.0;

			// milliseconds, default = 1000 ms
			if ( EngineCommon.RegistryExt.getDword( key, "maxStartSilence" ) is int maxStartMs )
				maxStartSilence = maxStartMs / 1000.0;

			// milliseconds, default = 1500 ms
			if ( EngineCommon.RegistryExt.getDword( key, "maxMidSilence" ) is int maxMidMs )
				maxMidSilence = maxMidMs / 1000.0;

			// Written to the field, so no change notification is raised during load.
			if ( EngineCommon.RegistryExt.getDword( key, "useFilters" ) is int val )
				m_useFilters = val != 0;
		}

		/// <summary>
		/// Throws NullReferenceException when no capture source is selected; validate reports that
		/// case first.
		/// </summary>
		public void save()
		{
			using var key = ( customKey ?? EngineCommon.WhisperRegistry.key ).CreateSubKey( registryKey, writable: true );
			// Rounds to whole milliseconds, e.g. 1.5 s becomes 1500; the checked cast throws for
			// values beyond int range.
			void saveMilliseconds( string name, double seconds )
			{
				double millis = Math.Round( seconds * 1000 );
				EngineCommon.RegistryExt.setDword( key, name, checked( (int)millis ) );
			}

			EngineCommon.RegistryExt.setDword( key, "captureBackend", (int)selectedCaptureSource.backend );
			EngineCommon.RegistryExt.setString( key, "captureEndpoint", selectedCaptureSource.endpoint );
			// Falls back to "en" when no language is selected.
			EngineCommon.RegistryExt.setLanguage( key, selectedLanguage?.id ?? "en" );
			EngineCommon.RegistryExt.setBool( key, "translate", multilingual && translateChecked );
			// store milliseconds in the registry
			saveMilliseconds( "minimumDuration", minimumDuration );
			saveMilliseconds( "maximumDuration", maximumDuration );
			saveMilliseconds( "pastBuffer", pastBuffer );
			saveMilliseconds( "maxStartSilence", maxStartSilence );
			saveMilliseconds( "maxMidSilence", maxMidSilence );
			// nameof gives "voiceDetectionThreshold", the same value name load reads.
			EngineCommon.RegistryExt.setDword( key, nameof( voiceDetectionThreshold ),
				GameChatOptions.voiceThresholdByte( voiceDetectionThreshold ) );
			EngineCommon.RegistryExt.setDword( key, "useFilters", ( useFilters ? 1 : 0 ) );

			// Filters are written through the filter source, not by the DWORDs above.
			filterSource.save( liveFilters.getFilters() );
		}

		/// <summary>
		/// Returns the first failing message, checked in this order, or null when all pass; e.g.
		/// minimum 2 and maximum 1 fails the maximum check.
		/// </summary>
		public string validate()
		{
			if ( ( captureSources?.Length ?? 0 ) <= 0 )
				return "This computer doesn't have any microphones";

			if ( selectedCaptureSource == null )
				return "Please select audio capture device";

			if ( voiceDetectionThreshold < 0 || voiceDetectionThreshold > 1 )
				return "Voice activity detection threshold should be in [ 0 .. 1 ] interval";
			if ( minimumDuration < 1 || minimumDuration > 5 )
				return "Minimum audio duration should be in [ 1 .. 5 ] seconds interval";
			// The upper bound is also the largest maximum accepted before result converts it.
			if ( maximumDuration < minimumDuration || maximumDuration > 29 )
				return "Maximum audio duration should be ≥ minimum duration, and ≤ 29 seconds";
			if ( pastBuffer < 0 || pastBuffer > 15 )
				return "Past buffer should be in [ 0 .. 15 ] seconds interval";
			if ( maxStartSilence < 0 || maxStartSilence > 5 )
				return "Maximum start silence should be in [ 0 .. 5 ] seconds interval";
			if ( maxMidSilence < 0 || maxMidSilence > 2 )
				return "Maximum silence should be in [ 0 .. 2 ] seconds interval";
			return null;
		}

		/// <exception cref="ArgumentException"> Options are invalid - check validate() </exception>
		public GameChatOptions result( bool forProductionUse )
		{
			// The checked ushort cast throws above 65535 ms; validated ranges stay within 29000
			// ms.
			static ushort milliseconds( double seconds )
			{
				return checked( (ushort)(int)Math.Round( seconds * 1000 ) );
			}

			// Invalid settings throw here rather than producing partial options.
			if ( validate() is string error )
				throw new ArgumentException( error );

			// The language id may be null when nothing is selected.
			var val = new sGameChatOptions {
				deviceBackend = selectedCaptureSource.backend,
				deviceEndpoint = selectedCaptureSource.endpoint,
				language = new( selectedLanguage?.id ),
			};
			if ( multilingual && translateChecked )
				val.flags |= GameChatFlags.Translate;

			val.voiceDetectionThreshold = voiceDetectionThreshold;
			val.minDuration = milliseconds( minimumDuration );
			val.maxDuration = milliseconds( maximumDuration );
			val.pastBuffer = milliseconds( pastBuffer );
			val.maxStartSilence = milliseconds( maxStartSilence );
			val.maxMidSilence = milliseconds( maxMidSilence );
			// Filters are attached only when filtering is on; otherwise tokensFilters is left
			// unset.
			if ( useFilters != false )
			{
				val.flags |= GameChatFlags.FilterWords;
				val.tokensFilters = liveFilters.getFilters();
			}

			// Requested by the caller through forProductionUse, separately from the stored
			// settings.
			if ( forProductionUse )
				val.flags |= GameChatFlags.DeliverTextOnly;

			return new( val, null );
		}
	}
}
