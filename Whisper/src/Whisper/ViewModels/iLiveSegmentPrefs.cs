/*
 * Loads and saves segment view preferences; save takes them by readonly reference.
 */
namespace Whisper.ViewModels;

public interface iLiveSegmentPrefs
	{
	SegmentViewPrefs load ();

	void save (in SegmentViewPrefs viewPrefs);
	}
