using System;
using System.Runtime.InteropServices;
using EngineCommon;

namespace Whisper
{
	/// <summary>
	/// One record of the native array passed to <see cref="iTextSinkInterop.onNewText"/>
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	internal struct SegmentInterop
	{
		/// <summary> TimeSpan ticks from the start of the file </summary>
		public long start, end;
		[MarshalAs( UnmanagedType.LPWStr )]
		public string text;
		/// <summary> Serialised word timestamps read by <see cref="DeserialisedTimestamps"/>, or 0 when they were not requested </summary>
		public nint timestamps;
		public int timestampsLength;
		/// <summary> Index of the audio window the segment was transcribed from </summary>
		public int windowIndex;
	}

	/// <summary>
	/// A transcribed segment, copied out of native memory
	/// </summary>
	public sealed class Segment : iTextSegment
	{
		public TimeSpan start { get; }
		public TimeSpan end { get; }
		public string segmentText { get; }
		public bool isTextEmpty => string.IsNullOrWhiteSpace( segmentText );

		/// <summary> Words with their times and metadata; null unless word timestamps were requested </summary>
		public iWordTimestamps? words { get; }

		public int windowIndex { get; }

		internal unsafe Segment( in SegmentInterop rec )
		{
			start = TimeSpan.FromTicks( rec.start );
			end = TimeSpan.FromTicks( rec.end );
			segmentText = rec.text ?? "";
			windowIndex = rec.windowIndex;
			if( rec.timestamps != 0 )
				words = new DeserialisedTimestamps( new ReadOnlySpan<byte>( (void*)rec.timestamps, rec.timestampsLength ) );
		}
	}
}
