/*
 * Holds the transcription settings edited in the options window and stores them in the registry
 * under an "Options" subkey. TranscribeOptionsModel is the plain value form of these settings. Its
 * defaults() seeds it, load() overlays only the values found in the registry, save() writes them
 * back, and makeOptions() builds the engine's TranscribeOptions. TranscribeOptionsVM binds those
 * values and the file pre-processing options from FileOptionsModel to the window. Its constructor
 * applies the defaults and then the saved values. transcribeValues() and fileOptions() turn the
 * edited fields back into models and throw ArgumentException on out-of-range input. Saving,
 * building options and change detection all go through these two methods, so a bad field stops
 * each of them.
 */
using EngineCommon;
using EngineCommon.ViewModels;
using EngineCommon.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

namespace Whisper.ViewModels
{
	internal struct TranscribeOptionsModel
	{
		/// <summary>
		/// Registry subkey name shared by load, save and the window position helpers, so all these
		/// values live side by side.
		/// </summary>
		internal const string subkey = "Options";

		/// <summary>
		/// Every field is assigned because a struct local must be fully assigned before it is
		/// returned; load relies on starting from these values, since it only overwrites what it
		/// finds.
		/// </summary>
		public static TranscribeOptionsModel defaults()
		{
			TranscribeOptionsModel model;
			model.temperatures = TranscribeOptions.defaultTemperatures;
			model.initialPrompt = string.Empty;
			model.beamSearch = true;
			model.carryInitialPrompt = false;
			model.unicodeFilter = true;
			model.beamSize = 4;
			model.beamSearchPatience = 4;
			model.bestOf = 16;
			return model;
		}

		/// <summary>
		/// A field keeps its current value when the registry value is absent or the getter returns
		/// null, so call this on a model that was already filled by defaults().
		/// </summary>
		public void load( Microsoft.Win32.RegistryKey appKey )
		{
			using Microsoft.Win32.RegistryKey? key = appKey?.OpenSubKey( subkey );
			// A null appKey also ends up here through the ?. operator, leaving every field
			// untouched.
			if( key == null )
			{
				return;
			}
			if( key.getBoolEx( nameof( TranscribeOptionsModel.beamSearch ) ) is bool beamSearch ) {
				this.beamSearch = beamSearch;
			}
			if( key.getBoolEx( nameof( TranscribeOptionsModel.unicodeFilter ) ) is bool unicodeFilter ) {
				this.unicodeFilter = unicodeFilter;
			}
			// Temperatures are stored in the two forms that save writes: a DWORD for a single
			// value, converted with asFloat, or binary data of packed 4-byte floats, so 8 bytes
			// give two temperatures; any other value kind leaves the list unchanged.
			switch( key.GetValue( nameof( temperatures ) ) )
			{
			case int valint:
				temperatures = new SingleArray<float>( valint.asFloat() );
				break;

			case byte[] valba:
				// MemoryMarshal.Cast yields length / 4 floats, so trailing bytes beyond a multiple
				// of four are dropped.
				temperatures = MemoryMarshal.Cast<byte, float>( (ReadOnlySpan<byte>)valba ).ToArray();
				break;
			}
			if( key.getString( nameof( TranscribeOptionsModel.initialPrompt ) ) is string initialPrompt ) {
				this.initialPrompt = initialPrompt;
			}
			if( key.getBoolEx( nameof( TranscribeOptionsModel.carryInitialPrompt ) ) is bool carryInitialPrompt ) {
				this.carryInitialPrompt = carryInitialPrompt;
			}
			if( key.getDword( nameof( TranscribeOptionsModel.beamSize ) ) is int beamSize ) {
				this.beamSize = beamSize;
			}
			if( key.getSingle( nameof( TranscribeOptionsModel.beamSearchPatience ) ) is float beamSearchPatience ) {
				this.beamSearchPatience = beamSearchPatience;
			}
			if( key.getDword( nameof( TranscribeOptionsModel.bestOf ) ) is int bestOf ) {
				this.bestOf = bestOf;
			}
		}

		/// <summary>
		/// Creates the subkey if it is missing and writes every field on each call.
		/// </summary>
		public void save( Microsoft.Win32.RegistryKey appKey )
		{
			using Microsoft.Win32.RegistryKey key = appKey.CreateSubKey( subkey, true );
			key.setBoolEx( nameof( beamSearch ), beamSearch );
			// Mirrors load: two or more temperatures go out as binary, one as a DWORD through
			// asInt, and none removes the value so that a later load keeps its default.
			if( temperatures.Count > 1 ) {
				var src = MemoryMarshal.AsBytes( Net4Compat.span( temperatures ) ).ToArray();
				key.SetValue( nameof( temperatures ), src, Microsoft.Win32.RegistryValueKind.Binary );
			} else if( temperatures.Count == 1 ) {
				key.setDword( nameof( temperatures ), temperatures[ 0 ].asInt() );
			} else {
				key.deleteValue( nameof( temperatures ) );
			}
			// A blank or whitespace prompt removes the value, so load then keeps the empty
			// default.
			if( string.IsNullOrWhiteSpace( initialPrompt ) ) {
				key.deleteValue( nameof( initialPrompt ) );
			} else {
				key.setString( nameof( initialPrompt ), initialPrompt );
			}
			key.setBoolEx( nameof( carryInitialPrompt ), carryInitialPrompt );
			key.setBoolEx( nameof( unicodeFilter ), unicodeFilter );

			key.setDword( nameof( beamSize ), beamSize );
			key.setDword( nameof( bestOf ), bestOf );
			key.setSingle( nameof( beamSearchPatience ), beamSearchPatience );
		}

		/// <summary> Сконструировать готовые параметры </summary>
		public TranscribeOptions makeOptions()
		{
			TranscribeOptions options = new TranscribeOptions();
			DecodingOptions decoding = new DecodingOptions();
			// With greedy decoding, beam size and patience are not copied and DecodingOptions
			// keeps its own values for them.
			if( beamSearch ) {
				decoding.beamSize = beamSize;
				decoding.patience = beamSearchPatience;
			}
			decoding.bestOf = bestOf;
			decoding.unicodeFilter = unicodeFilter;
			options.decodingOptions = decoding;
			var tempr = temperatures;
			// An empty temperature list becomes a single 0.0, so the options always carry at least
			// one temperature.
			if( tempr.Count <= 0 )
				tempr = new SingleArray<float>( 0.0f );
			options.temperatures = tempr;
			// carryInitialPrompt only takes effect together with a non-blank prompt.
			if( !string.IsNullOrWhiteSpace( initialPrompt ) ) {
				options.initialPrompt = initialPrompt;
				if( carryInitialPrompt ) {
					options.carryInitialPrompt = carryInitialPrompt; // false by default
				}
			}
			return options;
		}

		/// <summary>
		/// Compares field by field; temperatures must match element by element in order, and floats
		/// are compared exactly; changedTranscribe uses this to detect edits.
		/// </summary>
		public bool equals( in TranscribeOptionsModel that )
		{
			if( !temperatures.SequenceEqual( that.temperatures ) )
				return false;
			if( initialPrompt != that.initialPrompt )
				return false;
			if( beamSearch != that.beamSearch )
				return false;
			if( carryInitialPrompt != that.carryInitialPrompt )
				return false;
			if( beamSize != that.beamSize )
				return false;
			if( bestOf != that.bestOf )
				return false;
			if( beamSearchPatience != that.beamSearchPatience )
				return false;
			if( unicodeFilter != that.unicodeFilter )
				return false;
			return true;
		}

		/// <summary>
		/// transcribeValues accepts 1 to 4 when beam search is on.
		/// </summary>
		public float beamSearchPatience;

		/// <summary>
		/// When built by the view model, the list is sorted ascending with no duplicates; the
		/// registry form is handled in load and save.
		/// </summary>
		public IReadOnlyList<float> temperatures;

		/// <summary> Something to feed into whisper as “hint” about contents to transcribe. </summary>
		public string initialPrompt;

		/// <summary> false: Greedy, true: Beam Search </summary>
		public bool beamSearch;

		/// <summary> default value is false </summary>
		public bool carryInitialPrompt;

		public bool unicodeFilter;

		/// <summary> permitted values in [ 2 .. 16 ] range </summary>
		public int beamSize;

		/// <summary> permitted values in [ 1 .. 32 ] range </summary>
		public int bestOf;

		/// <summary>
		/// Registry value name under the Options subkey for the window's saved position.
		/// </summary>
		const string valWindowPos = "windowPosition";

		/// <summary>
		/// Returns null when the subkey does not exist; otherwise it returns whatever
		/// WindowPosition.load gives.
		/// </summary>
		public static WindowPosition? windowPosLoad( Microsoft.Win32.RegistryKey appKey )
		{
			using Microsoft.Win32.RegistryKey? key = appKey?.OpenSubKey( subkey );
			return key == null ? null : WindowPosition.load( key, valWindowPos );
		}

		/// <summary>
		/// Creates the subkey when it is missing, unlike windowPosLoad.
		/// </summary>
		public static void windowPosSave( Microsoft.Win32.RegistryKey appKey, WindowPosition pos )
		{
			using( var key = appKey.CreateSubKey( subkey, true ) )
				pos.save( key, valWindowPos );
		}
	}


	/// <summary>
	/// Most properties here raise no change notification when set, so code that replaces many
	/// values at once calls Refresh(). The temperatures and prompt stay raw text until
	/// transcribeValues parses them.
	/// </summary>
	public sealed class TranscribeOptionsVM : PropertyChangedBase
	{
		/// <summary>
		/// Application key supplied by the caller and used for every load, save and change check.
		/// </summary>
		readonly Microsoft.Win32.RegistryKey registryKey;

		/// <summary>
		/// Space-separated temperature text as edited in the window; it is parsed only when values
		/// are validated.
		/// </summary>
		public string temperatures { get; set; } = string.Empty;

		public string initialPrompt { get; set; } = string.Empty;

		public TranscribeOptionsVM( Microsoft.Win32.RegistryKey registryKey, iOptionsOwner owner ) : base()
		{
			this.registryKey = registryKey;
			this.owner = owner;
			// The word filters view model must exist before applyValues(InputFileOptions) runs,
			// because that method calls wordFiltersVM.reset.
			var filters = TokenFilterModel.load( registryKey );
			wordFiltersVM = new LiveTokensFilterVM( in filters );
			var main = TranscribeOptionsModel.defaults();
			main.load( registryKey );
			applyValues( in main );
			var file = FileOptionsModel.load( registryKey );
			applyValues( in file );
			// select saved tab index
			if( registryKey.getDword( nameof( selectedTabIndex ) ) is int intval && intval >= 0 && intval < countTabs ) {
				m_selectedTabIndex = intval;
			}
		}

		/// <summary>
		/// Restores defaults in the window without touching the registry; Refresh is needed because
		/// most setters raise no notification.
		/// </summary>
		internal void reset()
		{
			var main = TranscribeOptionsModel.defaults();
			applyValues( in main );
			var options = FileOptionsModel.defaults();
			applyValues( in options );
			Refresh();
		}

		public bool beamSearch {
			get => m_beamSearch;
			set {
				m_beamSearch = value;
				NotifyOfPropertyChange( nameof( beamSearch ) );
			}
		}

		public bool carryInitialPrompt { get; set; }

		public int beamSize { get; set; }

		public int bestOf { get; set; }

		public bool unicodeFilter { get; set; }

		public float beamSearchPatience { get; set; }

		static string temperaturesPrint( IEnumerable<float> list )
		{
			return string.Join( " ", list );
		}

		/// <summary>
		/// Sorts the list, then compacts it in place with j as the write position; for example
		/// [0.4, 0, 0.4, 0.2] sorts to [0, 0.2, 0.4, 0.4], ends with i = 4 and j = 3, and
		/// RemoveRange(3, 1) leaves [0, 0.2, 0.4]. An empty list returns early because list[0]
		/// would throw.
		/// </summary>
		static void sortUnique( List<float> list )
		{
			if( list.Count < 1 )
				return;
			list.Sort();
			var previous = list[ 0 ];
			int i = 1, j = 1;
			for( ; i < list.Count; ++i ) {
				var value = list[ i ];
				if( value == previous )
					continue;
				if( i != j ) {
					list[ j ] = value;
				}
				previous = value;
				++j;
			}
			if( i != j ) {
				list.RemoveRange( j, i - j );
			}
		}

		/// <summary>
		/// Blank text gives new float[1], which is a single 0. A token that does not parse, or a
		/// value outside [0, 1], throws ArgumentException. For example "0.4 0 0.2 0.2" gives [0,
		/// 0.2, 0.4].
		/// </summary>
		static float[] temperaturesParse( string str )
		{
			if( string.IsNullOrWhiteSpace( str ) )
				return new float[ 1 ];
			var list = new List<float>();
			foreach( string s in Net4Compat.Split( str, ' ', StringSplitOptions.RemoveEmptyEntries ) ) {
				float val = 0;
				if( !float.TryParse( s, out val ) ) {
					throw new ArgumentException( "Unable to parse string into number: " + "\"" + s + "\"" );
				}
				// Written as a negated range test so that NaN, for which both comparisons are
				// false, is also rejected.
				if( !( val >= 0.0f && val <= 1.0f ) )
					throw new ArgumentException( "Temperature values should be in [ 0.0 .. 1.0 ] interval" );
				list.Add( val );
			}
			sortUnique( list );
			return list.ToArray();
		}

		// called from GUI thread
		TranscribeOptionsModel transcribeValues()
		{
			var rv = TranscribeOptionsModel.defaults();
			rv.beamSearch = beamSearch;
			rv.carryInitialPrompt = carryInitialPrompt;
			rv.temperatures = temperaturesParse( this.temperatures );
			// Writes the normalised text back, sorted and without duplicates, so the user sees it;
			// this happens before the range checks below, so the text is reformatted even if one
			// of them throws.
			this.temperatures = temperaturesPrint( rv.temperatures );
			NotifyOfPropertyChange( nameof( temperatures ) ); // make formatting visible
			rv.initialPrompt = initialPrompt;
			rv.beamSize = beamSize;
			rv.beamSearchPatience = beamSearchPatience;
			// Beam size, patience and the first-temperature rule are checked only in beam search
			// mode, so out-of-range beam values pass through unchecked when greedy decoding is
			// selected.
			if( beamSearch ) {
				if( beamSize < 2 || beamSize > 16 ) {
					throw new ArgumentException( "Beam size should be in [ 2 .. 16 ] range" );
				}
				if( beamSearchPatience < 1 || beamSearchPatience > 4 )
					throw new ArgumentException( "Patience in beam search should be in [ 1.0 .. 4.0 ] range" );
				// After sortUnique, element 0 is the smallest temperature, and the list is never
				// empty because blank text parses to [0].
				if( rv.temperatures[ 0 ] >= 6.1035156e-05f )
					throw new ArgumentException( "When beam search is enabled, the first temperature must be zero" );
			}
			// Checked in both decoding modes.
			if( bestOf < 1 || bestOf > 32 ) {
				throw new ArgumentException( "“Best of” parameter should be in [ 1 .. 32 ] range" );
			}
			rv.bestOf = bestOf;
			rv.unicodeFilter = unicodeFilter;
			return rv;
		}

		void applyValues( in TranscribeOptionsModel model )
		{
			beamSearch = model.beamSearch;
			temperatures = temperaturesPrint( model.temperatures );
			initialPrompt = model.initialPrompt;
			carryInitialPrompt = model.carryInitialPrompt;
			beamSize = model.beamSize;
			beamSearchPatience = model.beamSearchPatience;
			bestOf = model.bestOf;
			unicodeFilter = model.unicodeFilter;
		}

		/// <summary>
		/// Thresholds are stored as fractions but edited as percentages, so 0.25 becomes 25.
		/// </summary>
		void applyValues( in InputFileOptions model )
		{
			useVoiceActivity = model.useVoiceActivity;
			m_wordFilters = model.tacticFlag( eTranscribeTactic.WordFilters );
			m_vadSegments = model.tacticFlag( eTranscribeTactic.VadSegments );
			vadThresholdSeek = model.voiceThresholdSeek * 100.0f;
			vadThresholdFilter = model.voiceThresholdFilter * 100.0f;
			maxTemporalRetries = model.maxTemporalRetries;
			wordFiltersVM.reset( model.wordFilters );
		}


		/// <param name="saveCurrent"> – whether current values must be saved to registry. </param>
		internal void close( bool saveCurrent )
		{
			// Either builder can throw on invalid input before owner.optionsClosed runs; if
			// fileOptions throws, the transcribe values have already been written.
			if( saveCurrent ) {
				transcribeValues().save( registryKey );
				fileOptions().save( registryKey );
			}
			owner.optionsClosed();
		}

		/// <summary> This hooks up the state of Transcribe parameters & Audio file pre-processing parameters. </summary>
		internal OptionsModel currentOptions()
		{
			// Both calls validate and may throw ArgumentException.
			var first = transcribeValues();
			var second = fileOptions();
			return new OptionsModel( in first, in second );
		}

		/// <summary> compare against current registry </summary>
		bool changedTranscribe()
		{
			// The baseline is the defaults overlaid with the registry, built the same way as in
			// the constructor; transcribeValues also reformats the temperature text as a side
			// effect.
			var cur = transcribeValues();
			var def = TranscribeOptionsModel.defaults();
			def.load( registryKey );
			return !cur.equals( in def );
		}

		bool changedFile()
		{
			var cur = fileOptions();
			var def = FileOptionsModel.load( registryKey );
			return !cur.equals( in def );
		}

		internal bool changedMade()
		{
			// Short-circuits, so the file options are not validated when the transcribe options
			// already differ.
			return changedTranscribe() || changedFile();
		}

		internal WindowPosition? loadWindowPosition()
		{
			return TranscribeOptionsModel.windowPosLoad( registryKey );
		}

		internal void saveWindowPosition( WindowPosition pos )
		{
			TranscribeOptionsModel.windowPosSave( registryKey, pos );
		}

		/// <summary>
		/// Radio-button pair: setting a button to false is ignored, and the button set to true
		/// updates the shared flag and notifies its partner and the dependent visibilities.
		/// </summary>
		public bool tacticOriginal {
			get => !useVoiceActivity;
			set {
				if( value ) { // radio
					useVoiceActivity = false;
					NotifyOfPropertyChange( nameof( tacticVAD ) );
					NotifyOfPropertyChange( nameof( visVadPrefs ) );
					NotifyOfPropertyChange( nameof( visWordFilters ) );
				}
			}
		}

		public bool tacticVAD {
			get => useVoiceActivity;
			set {
				if( value ) { // radio
					useVoiceActivity = true;
					NotifyOfPropertyChange( nameof( tacticOriginal ) );
					NotifyOfPropertyChange( nameof( visVadPrefs ) );
					NotifyOfPropertyChange( nameof( visWordFilters ) );
				}
			}
		}

		public byte maxTemporalRetries { get; set; }

		public Visibility visVadPrefs => useVoiceActivity ? Visibility.Visible : Visibility.Collapsed;

		public bool wordFilters {
			get => m_wordFilters;
			set {
				m_wordFilters = value;
				NotifyOfPropertyChange();
				NotifyOfPropertyChange( nameof( visWordFilters ) );
			}
		}

		/// <summary>
		/// Shown only when both voice activity and word filters are on; it stays Hidden rather than
		/// Collapsed otherwise.
		/// </summary>
		public Visibility visWordFilters
			=> useVoiceActivity == true && wordFilters == true ? Visibility.Visible : Visibility.Hidden;

		public bool vadSegments {
			get => m_vadSegments;
			set {
				m_vadSegments = value;
				NotifyOfPropertyChange( nameof( visVadSegments ) );
			}
		}

		public Visibility visVadSegments
			=> m_vadSegments == false ? Visibility.Hidden : Visibility.Visible;

		public LiveTokensFilterVM wordFiltersVM { get; }

		/// <summary>
		/// Without voice activity this returns a freshly constructed InputFileOptions with nothing
		/// else set. With voice activity, TemporalFallback is always added and retries must lie in
		/// 2 to 16. The percentages go back to fractions, so 25 becomes 0.25. Turning on word
		/// filters adds both WordFilters and WordsUnfiltered.
		/// </summary>
		InputFileOptions fileOptions()
		{
			InputFileOptions rv = new InputFileOptions();
			if( useVoiceActivity ) {
				rv.tactic = eTranscribeTactic.UseVoiceActivity
					| eTranscribeTactic.TemporalFallback; // always
				if( maxTemporalRetries < 2 || maxTemporalRetries > 16 ) {
					throw new ArgumentException( "Maximum window retries should be in [ 2 .. 16 ] range" );
				}
				rv.maxTemporalRetries = maxTemporalRetries;
				// percentage to internal linear
				rv.voiceThresholdSeek = vadThresholdSeek * 0.01f;
				if( vadSegments ) {
					rv.tactic |= eTranscribeTactic.VadSegments;
				}
				if( wordFilters ) {
					rv.tactic |= eTranscribeTactic.WordFilters;
					rv.tactic |= eTranscribeTactic.WordsUnfiltered;
				}
				rv.voiceThresholdFilter = vadThresholdFilter * 0.01f;
				rv.wordFilters = wordFiltersVM.getFilters();
				rv.silenceBefore = rv.silenceAfter = 100;
				rv.maxMidSilence = 1000;
			}
			return rv;
		}

		bool m_beamSearch;

		bool useVoiceActivity;

		/// <summary>
		/// These start true and are overwritten by applyValues from the saved file options.
		/// </summary>
		bool m_wordFilters = true;

		int m_selectedTabIndex;
		const int countTabs = 2;

		bool m_vadSegments = true;

		/// <summary>
		/// The setter writes to the registry immediately, whether or not close later saves.
		/// </summary>
		public int selectedTabIndex {
			get => m_selectedTabIndex;
			set {
				m_selectedTabIndex = value;
				registryKey.setDword( nameof( selectedTabIndex ), value );
			}
		}

		public iOptionsOwner owner { get; }

		/// <summary>
		/// Percent defaults that the constructor and reset overwrite through applyValues.
		/// </summary>
		public float vadThresholdSeek { get; set; } = 25;

		public float vadThresholdFilter { get; set; } = 50;
	}

	/// <summary> Read-only list of exactly one item </summary>
	internal sealed class SingleArray<T> : System.Collections.ObjectModel.ReadOnlyCollection<T>
	{
		/// <summary>
		/// Wraps a new one-element array, so the collection's Count is always 1.
		/// </summary>
		public SingleArray( T item ) : base( new[] { item } ) { }
	}
}
