/*
 * Holds the word-highlight mode picked in the display settings popup and hands it to text views as
 * a TextViewPrefs value. Every assignment of the selected item raises viewPrefsUpdated with a
 * newly built prefs value, even when the same item is chosen again.
 */
using System;
using System.Linq;
using EngineCommon.ViewModels;
using Voxtral.ViewModels;

namespace Voxtral.ViewModels;

// View model for the display settings popup

public sealed class TextViewPrefsVM : iTextHost
{
	// Word highlight options for the given mode
	public PrefsItem[] highlightItems => s_highlightItems;
	public PrefsItem selectedHighlightItem
	{
		get => m_highlight;
		set
		{
			// The cast throws InvalidCastException if the binding passes any PrefsItem that is not
			// an EnumItem<eWordHighlight>.
			m_highlight = (EnumItem< eWordHighlight >)value;
			viewPrefsUpdated?.Invoke( this, currentValue() );
		}
	}

	// Display prefs
	TextViewPrefs iTextHost.segmentViewPrefs => currentValue();
	public event Action<iTextHost,TextViewPrefs>? viewPrefsUpdated;

	// Construction
	public TextViewPrefsVM( eWordHighlight wordHighlight = eWordHighlight.ProbAverage )
	{
		// First throws InvalidOperationException if no reflected item carries the requested mode.
		m_highlight = s_highlightItems.First( i => i.value == wordHighlight );
	}

	TextViewPrefs currentValue() => new TextViewPrefs( m_highlight!.value );

	// Backings
	EnumItem< eWordHighlight >? m_highlight;
	static readonly EnumItem< eWordHighlight >[] s_highlightItems = EnumItem< eWordHighlight >.reflect();
}
