/*
 * Receives the sending collection together with its new view preferences.
 */
using Whisper.ViewModels;

namespace Whisper.Views;

public interface iSegmentViewPrefsUpdated
	{
	void viewPrefsUpdated (iSegmentsCollection sink, SegmentViewPrefs prefs);
	}
