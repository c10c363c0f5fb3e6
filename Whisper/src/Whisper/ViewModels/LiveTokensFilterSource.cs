/*
 * Loads and stores live token filter settings under a named subkey of either a supplied registry
 * key or the application's own key. When nothing is stored, it falls back to defaults. Reset
 * writes the default filter back, so later loads return it.
 */
using EngineCommon;
using Microsoft.Win32;
using Whisper.Capture;

namespace Whisper.ViewModels;

public sealed class LiveTokensFilterSource : iLiveTokensFilterSource, iLiveTokensFilter
	{
	private readonly string parentKey;
	private readonly RegistryKey? customKey;

	public LiveTokensFilterSource (string parentKey, RegistryKey? key = null)
		{
		this.parentKey = parentKey;
		customKey = key;
		}

	public LiveTokensFilters getFilters() => tryLoad() ?? LiveTokensFilters.defaults();
	LiveTokensFilters iLiveTokensFilter.getFilters() => getFilters();

	private LiveTokensFilters? tryLoad()
		{
		// Opened read-only; a missing subkey gives null here, and TokenFilterModel.tryLoad then
		// returns null.
		using (RegistryKey? r = (customKey ?? WhisperRegistry.key).OpenSubKey (parentKey, false))
			return TokenFilterModel.tryLoad (r);
		}

	internal void save (in LiveTokensFilters filters)
		{
		using (RegistryKey r = (customKey ?? WhisperRegistry.key).CreateSubKey (parentKey, true)!)
			TokenFilterModel.save (in filters, r);
		}

	void iLiveTokensFilterSource.update (in LiveTokensFilters filters) => save (in filters);

	LiveTokensFilters iLiveTokensFilterSource.reset()
		{
		LiveTokensFilters defaults = LiveTokensDefaultFilter.defaultFilter.getFilters();
		save (defaults);
		return defaults;
		}
	}
