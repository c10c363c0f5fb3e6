/*
 * Keeps the live segment view preferences in memory: they are read once from the registry when
 * constructed and returned by load. Save writes back only the fields that differ from the cached
 * copy, then replaces the cache. A missing subkey leaves the default preferences.
 */
using EngineCommon;
using EngineCommon.ViewModels;
using Microsoft.Win32;

namespace Whisper.ViewModels;

internal sealed class LiveSegmentPrefs : iLiveSegmentPrefs
	{
	private const string subkey = "LiveSegments";
	private const string highlight = "highlight";
	private const string filtered = "filtered";
	private SegmentViewPrefs current;

	public LiveSegmentPrefs()
		{
		current = default;
		using (RegistryKey? key = WhisperRegistry.openSubKey (subkey)) {
			if (key == null) return;
			eWordHighlight highlight = current.wordHighlight;
			bool filtered = current.showFilteredOut;
			// A missing or unreadable highlight value leaves the default from current in place.
			if (key.getEnum<eWordHighlight>(LiveSegmentPrefs.highlight) is eWordHighlight wh)
				highlight = wh;
			// Only a stored true changes the default.
			if (key.getBool (LiveSegmentPrefs.filtered))
				filtered = true;
			current = new SegmentViewPrefs (highlight, filtered);
			}
		}

	SegmentViewPrefs iLiveSegmentPrefs.load() => current;

	void iLiveSegmentPrefs.save (in SegmentViewPrefs viewPrefs)
		{
		// Equal preferences cause no registry access at all.
		if (viewPrefs == current ) return;
		using (RegistryKey? key = WhisperRegistry.createSubKey (subkey)) {
			if (viewPrefs.wordHighlight != current.wordHighlight)
				key.setDword (LiveSegmentPrefs.highlight, (uint) viewPrefs.wordHighlight);
			if (viewPrefs.showFilteredOut != current.showFilteredOut)
				key.setBool (LiveSegmentPrefs.filtered, viewPrefs.showFilteredOut);
			current = viewPrefs;
			}
		}
	}
