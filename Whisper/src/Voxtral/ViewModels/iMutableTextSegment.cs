/*
 * A text segment built word by word from UTF-8 bytes; it can be cleared or copied into an
 * immutable segment.
 */
using Whisper.Capture;

namespace Voxtral.ViewModels;

public interface iMutableTextSegment : iTextSegmentBase
	{
	void addWord (System.ReadOnlySpan<byte> utf8, in WordMetadata meta, object autoScrollVm);

	iTextSegmentBase immutableCopy ();

	void clear (object autoScrollVm);

	bool isEmpty { get; }
	}
