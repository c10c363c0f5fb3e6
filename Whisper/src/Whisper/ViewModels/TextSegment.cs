/*
 * Segment view model contracts. A segment renders into a WPF InlineCollection or a rich text
 * builder using SegmentViewPrefs, and its owning collection announces preference changes by event.
 */
using System.Windows.Documents;

namespace Whisper.ViewModels;

internal interface iTextSegmentVM
	{
	iSegmentsCollection owner { get; }

	void makeText (InlineCollection coll, SegmentViewPrefs viewPrefs);

	string tooltip { get; }
	
	void appendFormatted (iRichTextBuilder rb, SegmentViewPrefs viewPrefs);

	int windowIndex { get; }
	}

public interface iSegmentsCollection
	{
	SegmentViewPrefs segmentViewPrefs { get; }

	event System.Action<iSegmentsCollection, SegmentViewPrefs> viewPrefsUpdated;
	}

interface iSegmentPrefsHost
	{
	void onViewPrefsUpdated (SegmentViewPrefs viewPrefs);

	void clearSegments ();
	}
