/*
 * Keeps three engine options behind radio-button properties: encoder embeds and the audio and
 * language KV cache formats. It also tracks which named preset, if any, those options match.
 * Choosing a preset copies its options in and refreshes every binding, while changing one option
 * re-derives the preset by reverse lookup and falls back to Custom. The options are loaded from
 * the registry key at construction, createOptions packages the current set, and visibility follows
 * the selected model.
 */
using System.Collections.Generic;
using EngineCommon;
using EngineCommon.ViewModels;
using TensorOps;

namespace Voxtral.ViewModels;

// View model for Voxtral preset and advanced options selection
public sealed class VoxtralEngineOptionsVM : PropertyChangedBase
{
	// One engine preset for the quality/speed/memory profile
	enum ePreset : byte
	{
		Custom,
		Low,
		Medium,
		High,
	}

	// Visibility
	public System.Windows.Visibility visibility { get; private set; } = System.Windows.Visibility.Hidden;

	// Preset
	public bool presetLow
	{
		get => preset == ePreset.Low;
		// Radio buttons: only a true assignment acts; the false sent to the unchecked button is
		// ignored.
		set { if( value ) applyPreset( ePreset.Low ); }
	}
	public bool presetMedium
	{
		get => preset == ePreset.Medium;
		set { if( value ) applyPreset( ePreset.Medium ); }
	}
	public bool presetHigh
	{
		get => preset == ePreset.High;
		set { if( value ) applyPreset( ePreset.High ); }
	}

	// Encoder embeds
	public bool embedsPerformance
	{
		get => embeds == EmbedsOption.EmbedsBcmlOnly;
		set { if( value ) setEmbeds( EmbedsOption.EmbedsBcmlOnly ); }
	}
	public bool embedsBalanced
	{
		get => embeds == EmbedsOption.EmbedsBcmlSampling;
		set { if( value ) setEmbeds( EmbedsOption.EmbedsBcmlSampling ); }
	}
	public bool embedsUncompressed
	{
		get => embeds == EmbedsOption.EmbedsUncompressed;
		set { if( value ) setEmbeds( EmbedsOption.EmbedsUncompressed ); }
	}
	/// <summary>
	/// Writes that arrive while applyPreset is refreshing bindings are dropped, so a binding echo
	/// cannot change an option or re-run lookupPreset halfway through applying a preset.
	/// </summary>
	void setEmbeds( EmbedsOption option )
	{
		if( applyingPreset )
			return;

		embeds = option;
		lookupPreset();
	}

	// Audio KV cache
	public bool kvAudioInt8
	{
		get => kvAudio == KeyValueCacheFormat.Int8;
		set { if( value ) setCache( ref kvAudio, KeyValueCacheFormat.Int8 ); }
	}
	public bool kvAudioFp16
	{
		get => kvAudio == KeyValueCacheFormat.Uncompressed;
		set { if( value ) setCache( ref kvAudio, KeyValueCacheFormat.Uncompressed ); }
	}

	// Language KV cache
	public bool kvLanguageInt8
	{
		get => kvLanguage == KeyValueCacheFormat.Int8;
		set { if( value ) setCache( ref kvLanguage, KeyValueCacheFormat.Int8 ); }
	}
	public bool kvLanguageFp16
	{
		get => kvLanguage == KeyValueCacheFormat.Uncompressed;
		set { if( value ) setCache( ref kvLanguage, KeyValueCacheFormat.Uncompressed ); }
	}
	/// <summary>
	/// Takes the target field by ref so the audio and language setters share one path. Like
	/// setEmbeds, it ignores writes during a preset refresh and then re-derives the preset.
	/// </summary>
	void setCache( ref KeyValueCacheFormat field, KeyValueCacheFormat val )
	{
		if( applyingPreset )
			return;

		field = val;
		lookupPreset();
	}

	// Preset state
	void applyPreset( ePreset which )
	{
		// presetsApply has no Custom entry, so only Low, Medium or High may be passed; any other
		// value makes the indexer throw KeyNotFoundException.
		preset = which;
		var opts = presetsApply[ which ];
		embeds = opts.embeds;
		kvAudio = opts.cacheAudio;
		kvLanguage = opts.cacheLanguage;

		// The fields are already assigned before the guard goes up, so Refresh reports final
		// values, and the finally block clears the guard even if a handler throws.
		applyingPreset = true;
		try {
			Refresh();
		} finally {
			applyingPreset = false;
		}
	}
	VoxtralEngineOptions currentOptions() => new( embeds, kvAudio, kvLanguage );
	/// <summary>
	/// The lookup is keyed by the whole options value. For example, choosing uncompressed embeds on
	/// top of the Low preset gives a combination no table entry holds, so TryGetValue fails, preset
	/// becomes Custom and all three preset buttons read false.
	/// </summary>
	void lookupPreset()
	{
		// Determine named preset by checking preset values
		var opts = currentOptions();
		if( !presetsLookup.TryGetValue( opts, out preset ) )
			preset = ePreset.Custom;

		Refresh();
	}
	ePreset preset;

	// Options state
	EmbedsOption embeds;
	KeyValueCacheFormat kvAudio;
	KeyValueCacheFormat kvLanguage;
	/// <summary>
	/// The two tables must hold the same three pairs. If two presets had equal options, this
	/// initializer would throw on the duplicate key.
	/// </summary>
	readonly IReadOnlyDictionary< VoxtralEngineOptions,ePreset > presetsLookup = new Dictionary< VoxtralEngineOptions,ePreset >( 3 )
	{
		{ VoxtralEnginePresets.low,    ePreset.Low },
		{ VoxtralEnginePresets.medium, ePreset.Medium },
		{ VoxtralEnginePresets.high,   ePreset.High },
	};
	readonly IReadOnlyDictionary< ePreset,VoxtralEngineOptions > presetsApply = new Dictionary< ePreset,VoxtralEngineOptions >( 3 )
	{
		{ ePreset.Low,    VoxtralEnginePresets.low },
		{ ePreset.Medium, VoxtralEnginePresets.medium },
		{ ePreset.High,   VoxtralEnginePresets.high },
	};

	// Persistence
	readonly Microsoft.Win32.RegistryKey customKey;
	bool applyingPreset;

	// Construction
	public VoxtralEngineOptionsVM( Microsoft.Win32.RegistryKey customKey, LocalModelItem? selectedModel )
	{
		this.customKey = customKey;
		var loaded = EngineCommon.WhisperPrefs.loadVoxtral( customKey );
		embeds = loaded.embeds;
		kvAudio = loaded.cacheAudio;
		kvLanguage = loaded.cacheLanguage;

		// Loaded options that match no preset leave the view showing Custom.
		lookupPreset();
		updateVisibility( selectedModel );
	}
	public void updateVisibility( LocalModelItem? model )
	{
		var newVisibility = System.Windows.Visibility.Hidden;
		if( model != null && EngineFactory.getModelType( model.path ) == eModelType.Voxtral )
			newVisibility = System.Windows.Visibility.Visible;

		// Change notification is raised only when visibility actually flips, which avoids
		// redundant binding updates.
		if( newVisibility != visibility )
		{
			visibility = newVisibility;
			NotifyOfPropertyChange( nameof( visibility ) );
		}
	}
	internal VoxtralModelOptions createOptions( in EngineCommon.ModelOptions common ) => new()
	{
		common = common,
		voxtral = currentOptions()
	};
}
