/*
 * Shows the owner's segment view prefs as bindable properties. Getters read owner.segmentViewPrefs
 * each time; setters build a changed copy with a with expression and pass it to
 * owner.setViewPrefs, which stores, saves and announces it.
 */
using System;
using EngineCommon.ViewModels;

namespace Whisper.ViewModels;

/// <summary>
/// Highlight mode and filtered-word visibility of the live segments; the owner keeps and saves them.
/// </summary>
public sealed class LiveSegmentPrefsVM : PropertyChangedBase
{
	private static readonly EnumItem<eWordHighlight>[] s_highlightItems = EnumItem<eWordHighlight>.reflect();

	public LiveSegmentsCollection owner { get; }

	internal LiveSegmentPrefsVM( LiveSegmentsCollection owner )
	{
		this.owner = owner;
	}

	public PrefsItem[] highlightItems => s_highlightItems;

	public PrefsItem selectedHighlightItem
	{
		// Returns the item from the shared static list whose value matches the current highlight
		// mode.
		get => Array.Find( s_highlightItems, i => i.value == owner.segmentViewPrefs.wordHighlight )!;
		// The cast holds for items taken from highlightItems, all of which are
		// EnumItem<eWordHighlight>.
		set => owner.setViewPrefs( owner.segmentViewPrefs with { wordHighlight = ( (EnumItem<eWordHighlight>)value ).value } );
	}

	public bool showFilteredOut
	{
		get => owner.segmentViewPrefs.showFilteredOut;
		set => owner.setViewPrefs( owner.segmentViewPrefs with { showFilteredOut = value } );
	}
}
