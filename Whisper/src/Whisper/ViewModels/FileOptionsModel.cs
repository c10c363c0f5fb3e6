/*
 * Loads and saves the file transcription options (InputFileOptions) under an "Options" subkey of a
 * given application registry key. load starts from this class's defaults() and overrides tactic
 * flags, the two voice thresholds, the retry count and the word filters only where the key holds a
 * value. save writes every value back to the same names, so the two methods must stay in step.
 * Thresholds are stored as bytes using GameChatOptions' conversion helpers. setTactic is the
 * shared helper that turns one or more tactic bits on or off.
 */
using Microsoft.Win32;

namespace Whisper.ViewModels
{
	public static class FileOptionsModel
	{
		private const string subkey = "Options";
		private const string valLegacyMode = "legacyTranscribeTactic";
		/// <summary>
		/// Both bits follow the single legacy-mode value on load; save derives that value from
		/// UseVoiceActivity alone.
		/// </summary>
		internal const eTranscribeTactic voiceActivityBits = eTranscribeTactic.UseVoiceActivity | eTranscribeTactic.TemporalFallback;

		private const string vadSegments = "vadSegments";
		private const string wordFilters = "wordFilters";
		private const string vadThresholdSeek = "vadThresholdSeek";
		private const string vadThresholdFilter = "vadThresholdFilter";

		internal static InputFileOptions defaults()
		{
			// Starts from the engine defaults, then turns both voice activity bits on and
			// VadSegments off.
			var values = InputFileOptions.defaults();
			// swap
			values.tactic |= voiceActivityBits;
			values.tactic &= ~eTranscribeTactic.VadSegments;
			return values;
		}

		public static InputFileOptions load( RegistryKey appKey )
		{
			InputFileOptions values = defaults();

			using RegistryKey key = appKey?.OpenSubKey( subkey, writable: false );
			// A null appKey or a missing subkey gives defaults() unchanged, with VadSegments off.
			if ( key == null )
				return values;

			// no legacy mode
			setTactic( ref values, voiceActivityBits, !EngineCommon.RegistryExt.getBool( key, valLegacyMode ) );
			// Once the key exists, a missing vadSegments value reads as true, unlike the
			// defaults() path above.
			setTactic( ref values, eTranscribeTactic.VadSegments, EngineCommon.RegistryExt.getBoolDefaultTrue( key, vadSegments ) );
			setTactic( ref values, eTranscribeTactic.WordFilters, EngineCommon.RegistryExt.getBool( key, wordFilters ) );
			// Values are DWORDs; the checked byte cast throws OverflowException for anything
			// outside 0..255, such as 300.
			if ( EngineCommon.RegistryExt.getDword( key, vadThresholdSeek ) is int vadSeek )
				values.voiceThresholdSeek = GameChatOptions.voiceThresholdFloat( checked( (byte)vadSeek ) );
			if ( EngineCommon.RegistryExt.getDword( key, vadThresholdFilter ) is int vadFilter )
				values.voiceThresholdFilter = GameChatOptions.voiceThresholdFloat( checked( (byte)vadFilter ) );
			// Same checked byte conversion: a stored 256 throws instead of wrapping to 0.
			if ( EngineCommon.RegistryExt.getDword( key, "maxTemporalRetries" ) is int maxRetries )
				values.maxTemporalRetries = checked( (byte)maxRetries );

			// Word filters live in the same subkey as the flags.
			values.wordFilters = TokenFilterModel.load( key );

			return values;
		}

		/// <summary>
		/// Creates the subkey if it is absent, so unlike load this needs a non-null appKey.
		/// </summary>
		internal static void save( this in InputFileOptions values, RegistryKey appKey )
		{
			using RegistryKey key = appKey.CreateSubKey( subkey, writable: true );
			// Legacy mode is stored inverted: UseVoiceActivity set writes false.
			EngineCommon.RegistryExt.setBool( key, valLegacyMode, !values.tacticFlag( eTranscribeTactic.UseVoiceActivity ) );
			EngineCommon.RegistryExt.setBoolDefaultTrue( key, vadSegments, values.tacticFlag( eTranscribeTactic.VadSegments ) );
			EngineCommon.RegistryExt.setBool( key, wordFilters, values.tacticFlag( eTranscribeTactic.WordFilters ) );
			EngineCommon.RegistryExt.setDword( key, vadThresholdSeek, GameChatOptions.voiceThresholdByte( values.voiceThresholdSeek ) );
			EngineCommon.RegistryExt.setDword( key, vadThresholdFilter, GameChatOptions.voiceThresholdByte( values.voiceThresholdFilter ) );
			EngineCommon.RegistryExt.setDword( key, "maxTemporalRetries", values.maxTemporalRetries );

			TokenFilterModel.save( values.wordFilters, key );
		}

		internal static void setTactic( ref InputFileOptions options, eTranscribeTactic bit, bool val )
		{
			// Setting ORs the bits in; clearing ANDs the byte value with the complement of the
			// bits, e.g. clearing VadSegments leaves every other flag as it was.
			if ( val )
				options.tactic |= bit;
			else
				options.tactic = (eTranscribeTactic)( (byte)options.tactic & ~(byte)bit );
		}
	}
}
