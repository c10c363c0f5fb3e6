using System.Runtime.InteropServices;

namespace Whisper {
	/// <summary> Metadata for a slice of transcribed text. <para/>
	/// An inference period may contain multiple separate text elements, hence "slice". </summary>
	[StructLayout(LayoutKind.Auto)]
	public readonly struct CaptureSlice {
		/// <summary> Identifier of the transcribed utterance </summary>
		public readonly int id;

		/// <summary> This is the first slice with this <see cref="id"/> </summary>
		public readonly bool first;

		/// <summary> Text substring start offset </summary>
		public readonly int textStart;
		/// <summary> Text substring length </summary>
		public readonly int textLength;

		/// <summary> Substring time-span begin </summary>
		public readonly int timeBegin;
		/// <summary> Substring time-span end </summary>
		public readonly int timeEnd;

		/// <summary>
		/// Offsets index into the transcribed text; textStart + textLength must stay within it.
		/// </summary>
		internal CaptureSlice(int id, bool first, int textStart, int textLength, int timeBegin, int timeEnd) {
			this.id = id;
			this.first = first;
			this.textStart = textStart;
			this.textLength = textLength;
			this.timeBegin = timeBegin;
			this.timeEnd = timeEnd;
		}

		/// <summary> Slice which starts at the beginning of the text </summary>
		internal static CaptureSlice single(int id, bool first, int textLength, int timeBegin, int timeEnd) =>
			new CaptureSlice(id, first, 0, textLength, timeBegin, timeEnd);
	}
}
