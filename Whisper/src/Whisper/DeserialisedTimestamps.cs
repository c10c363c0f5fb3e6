/*
 * Wraps a serialised block of word timings for one segment. The constructor copies the text bytes,
 * a per-word int index and packed metadata out of the buffer. The interface members then return
 * words by position and turn frame offsets into times.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Whisper.Transcribe;

namespace Whisper
{
	/// <summary>
	/// Array of words, their time and metadata (timestamps, probabilities)
	/// </summary>
	sealed partial record DeserialisedTimestamps : iWordTimestamps, iSegmentWords
	{
		readonly int seek;
		readonly int length;

		readonly ReadOnlyMemory<byte> textInner;
		readonly ReadOnlyMemory<int> textIndex;
		readonly ReadOnlyMemory<WordMetadataPacked> metadata;

		public DeserialisedTimestamps ( ReadOnlySpan<byte> span )
		{
			// The header is four ints in 16 bytes: seek, the text byte length and the index byte
			// length; the fourth int is not read.
			var hdr = MemoryMarshal.Cast<byte, int>(span[..16]);
			span = span[16..];

			seek = hdr[0];
			var ll = hdr[1];
			var il = hdr[2];
			// The index holds one more int than there are words; for example, 40 bytes give 10
			// ints and 9 words.
			length = il / sizeof(int) - 1;

			textInner = span[..ll].ToArray();
			span = span[ll..];

			textIndex = MemoryMarshal.Cast<byte, int>(span[..il]).ToArray();
			span = span[il..];

			// Every byte after the index is read as metadata.
			metadata = MemoryMarshal.Cast<byte, WordMetadataPacked>(span).ToArray();
		}

		WordTiming IReadOnlyList<WordTiming>.this [ int index ] => makeItem(index);

		int IReadOnlyCollection<WordTiming>.Count => length;

		IEnumerator<WordTiming> enumerate ()
		{
			for ( int i = 0 ; i < length ; i++ )
				yield return makeItem(i);
		}

		IEnumerator<WordTiming> IEnumerable<WordTiming>.GetEnumerator () => enumerate();
		IEnumerator IEnumerable.GetEnumerator () => enumerate();

		TimeSpan iSegmentWords.time ( int rel )
		{
			var glob = seek + rel;
			// Each frame is 10 ms, so seek 100 and rel 50 give 150 frames, which is 1.5 seconds.
			var ticks = TimeSpan.TicksPerMillisecond * 10 * glob;
			return TimeSpan.FromTicks(ticks);
		}

		int iSegmentWords.framesTime ( int rel )
		{
			return seek + rel;
		}

		string iSegmentWords.text ( int index ) => Encoding.UTF8.GetString(wordText(index).Span);

		ReadOnlySpan<byte> iSegmentWords.utf8Span ( int index ) => wordText(index).Span;

		ReadOnlyMemory<byte> iSegmentWords.utf8Memory ( int index ) => wordText(index);

		bool iSegmentWords.isLastWord ( int index )
		{
			return index == length - 1;
		}
	}
}
