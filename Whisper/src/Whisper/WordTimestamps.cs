using System;
using System.Collections.Generic;
using Whisper.Transcribe;

namespace Whisper
{
	/// <summary>
	/// Metadata of one transcribed word as the engine serialises it after the word index.
	/// Times are in 10 ms units, the start relative to the segment's seek position.
	/// </summary>
	public readonly struct WordMetadataPacked
	{
		public readonly ushort startText, durationText;
		public readonly float probabilityText, probabilityTokens;
		public readonly ushort countTokens;
		public readonly WordStatus status;
		public readonly byte voiceText, voiceTokens;
	}

	/// <summary>
	/// A word of a segment, its absolute time and its metadata
	/// </summary>
	public readonly struct WordTiming
	{
		public readonly string text;
		public readonly TimeSpan start, end;
		public readonly WordMetadataPacked metadata;

		public WordTiming ( string text, TimeSpan start, TimeSpan end, in WordMetadataPacked metadata )
		{
			this.text = text;
			this.start = start;
			this.end = end;
			this.metadata = metadata;
		}
	}

	/// <summary>
	/// Words of a transcribed segment, when word timestamps were requested
	/// </summary>
	public interface iWordTimestamps : IReadOnlyList<WordTiming> { }

	sealed partial record DeserialisedTimestamps
	{
		WordTiming makeItem ( int index )
		{
			ref readonly WordMetadataPacked meta = ref metadata.Span[ index ];
			iSegmentWords words = this;
			return new WordTiming( words.text(index), words.time(meta.startText), words.time(meta.startText + meta.durationText), in meta );
		}

		/// <summary>
		/// UTF-8 bytes of the word, between its offset and the next one in the index
		/// </summary>
		ReadOnlyMemory<byte> wordText ( int index )
		{
			var offsets = textIndex.Span;
			return textInner[ offsets[ index ]..offsets[ index + 1 ] ];
		}
	}
}
