using System;
using Whisper.Capture;

namespace Whisper {
	/// <summary> Internal structure for dumping spans for unmanaged pass-through </summary>
	public unsafe struct LiveCapturePointers {
		/// <summary>
		/// Raw addresses into memory owned elsewhere; the spans made from them are only valid while
		/// that memory is.
		/// </summary>
		internal nint textBlob;
		internal nint wordIndex;
		internal nint words;
		internal nint segments;
		internal int textBlobLength;
		internal int wordIndexLength;
		internal int wordsLength;
		internal int segmentsLength;

		/// <summary> Convert pointers back to unpacked spans </summary>
		public static unsafe implicit operator LiveCaptureSpans(in LiveCapturePointers lcp) {
			// Lengths are element counts of each span type, not byte counts.
			return new LiveCaptureSpans(
				new ReadOnlySpan<byte>((void*) lcp.textBlob, lcp.textBlobLength),
				new ReadOnlySpan<int>((void*) lcp.wordIndex, lcp.wordIndexLength),
				new ReadOnlySpan<WordMetadata>((void*) lcp.words, lcp.wordsLength),
				new ReadOnlySpan<SegmentMetadata>((void*) lcp.segments, lcp.segmentsLength)
			);
		}
	}
}
