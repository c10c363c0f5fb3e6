/*
 * Holds the display preferences for chat segments: the word highlight mode and whether
 * filtered-out text is shown. Every change builds a fresh SegmentViewPrefs and hands it to the
 * host.
 */
using System.Windows;

namespace Whisper.ViewModels;

public sealed class GameChatSegmentPrefsVM : EngineCommon.ViewModels.PropertyChangedBase
{
	private EngineCommon.ViewModels.EnumItem<eWordHighlight> m_highlight;
	private bool m_showFiltered;

	/// <summary>
	/// Built once by reflecting over eWordHighlight and shared by every instance.
	/// </summary>
	private static readonly EngineCommon.ViewModels.EnumItem<eWordHighlight>[] s_highlightItems
		= EngineCommon.ViewModels.EnumItem<eWordHighlight>.reflect();

	public EngineCommon.ViewModels.PrefsItem[] highlightItems => s_highlightItems;

	public EngineCommon.ViewModels.PrefsItem selectedHighlightItem
	{
		get => m_highlight;
		set
		{
			// Any other PrefsItem type throws InvalidCastException. The host is notified even when
			// the same item is chosen again, unlike showFilteredOut.
			m_highlight = (EngineCommon.ViewModels.EnumItem<eWordHighlight>)value;
			host.onViewPrefsUpdated( viewPrefs() );
		}
	}

	public bool showFilteredOut
	{
		get => m_showFiltered;
		set
		{
			if ( value == m_showFiltered )
				return;
			m_showFiltered = value;
			host.onViewPrefsUpdated( viewPrefs() );
		}
	}

	internal readonly iSegmentPrefsHost host;

	internal GameChatSegmentPrefsVM( iSegmentPrefsHost host )
	{
		this.host = host;
		// Index 1 of the reflected items, so eWordHighlight needs at least two entries.
		m_highlight = s_highlightItems[1]; // default value
	}

	internal SegmentViewPrefs viewPrefs() => new( m_highlight.value, m_showFiltered );

}
