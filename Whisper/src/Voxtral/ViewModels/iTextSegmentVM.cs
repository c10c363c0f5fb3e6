using System;
using System.Text;
using System.Windows.Controls;

namespace Voxtral.ViewModels;

/// <summary>
/// Segment shown by VoxtralTextView; textUpdated is raised on the UI thread when words are added.
/// </summary>
public interface iTextSegmentVM
	{
	iTextHost owner { get; }

	event Action<iTextSegmentVM> textUpdated;

	/// <summary>
	/// Adds the words the text block doesn't show yet, or rebuilds it when the prefs have changed.
	/// </summary>
	void makeText (TextBlock textBlock, TextViewPrefs viewPrefs, bool timestamps);

	void appendPlain (StringBuilder sb);
	}
