/*
 * Per-word access to a segment: times by relative index, text as a string or as UTF-8 bytes.
 */
using System;

namespace Whisper.Transcribe;

interface iSegmentWords
	{
	TimeSpan time (int rel);

	int framesTime (int rel);

	string text (int index);

	ReadOnlySpan<byte> utf8Span (int index);

	ReadOnlyMemory<byte> utf8Memory (int index);

	bool isLastWord (int index);
	}
