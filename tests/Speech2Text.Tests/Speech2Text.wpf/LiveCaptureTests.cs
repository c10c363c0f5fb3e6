using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Whisper;
using Whisper.Capture;
using Whisper.ViewModels;
using Whisper.Views;
using Xunit;

namespace Speech2Text.Tests;

public class LiveCaptureTests
{
	static WordMetadata word( WordStatus status = WordStatus.Good )
		=> new WordMetadata( 0, 1, 0, 1, 0.5f, 0.5f, 1, status, 128, 128 );

	/// <summary>
	/// One engine batch as the capture sink hands it on; the words after the first
	/// <paramref name="good"/> are filtered out.
	/// </summary>
	static LiveCaptureSpans batch( string[] words, SegmentMetadata[] segments, int good = int.MaxValue )
	{
		byte[] blob = Encoding.UTF8.GetBytes( string.Concat( words ) );
		var index = new List<int> { 0 };
		foreach( string w in words )
			index.Add( index[ ^1 ] + Encoding.UTF8.GetByteCount( w ) );
		WordMetadata[] meta = words.Select( ( _, i ) => word( i < good ? WordStatus.Good : WordStatus.TextVAD ) ).ToArray();
		return new LiveCaptureSpans( blob, index.ToArray(), meta, segments );
	}

	static void add( LiveCaptureText text, string[] words, params SegmentMetadata[] segments )
		=> text.add( batch( words, segments ) );

	/// <summary>
	/// A segment sent in several batches grows in place; a new one starts after all earlier words,
	/// with its text offsets moved past the earlier text.
	/// </summary>
	[Fact]
	public void textMergesBatches()
	{
		var text = new LiveCaptureText();
		add( text, new[] { "Hi", " thére" }, new SegmentMetadata( 7, 0, 2, true ) );
		add( text, new[] { " all" }, new SegmentMetadata( 7, 0, 1, false ) );
		add( text, new[] { " Next", " one" }, new SegmentMetadata( 8, 0, 2, true ) );

		Assert.Equal( "Hi thére all Next one", Encoding.UTF8.GetString( text.fullText() ) );
		Assert.Equal( " all", Encoding.UTF8.GetString( text.wordText( 2 ) ) );
		Assert.Equal( new[] { (7, 0, 3, false), (8, 3, 2, true) },
			text.segments.ToArray().Select( s => (s.id, s.wordBegin, s.wordsCount, s.mutable) ) );

		var blob = new List<byte>();
		var index = new List<int>();
		var words = new List<WordMetadata>();
		string copy( int id )
		{
			text.copySegment( id, blob, index, words, out bool mutable );
			return $"{Encoding.UTF8.GetString( blob.ToArray() )}|{string.Join( ",", index )}|{words.Count}|{mutable}";
		}
		Assert.Equal( "Hi thére all|0,2,9,13|3|False", copy( 7 ) );
		Assert.Equal( " Next one|0,5,9|2|True", copy( 8 ) );

		SegmentMetadata next = text.findSegment( 8 );
		Assert.Equal( " Next one", Encoding.UTF8.GetString( text.segmentText( next ) ) );
		Assert.Equal( 2, text.segmentMeta( next ).Length );
		var joined = new List<int>();
		text.segmentIndex( next, joined, 100 );
		Assert.Equal( new[] { 105, 109 }, joined );
		Assert.Throws<ArgumentException>( () => text.findSegment( 9 ) );
		Assert.Throws<ArgumentOutOfRangeException>( () => text.wordText( 5 ) );
	}

	/// <summary>
	/// The batch buffer is cleared and reused for every engine call; ids start over in a new session.
	/// </summary>
	[Fact]
	public void textClearStartsOver()
	{
		var text = new LiveCaptureText();
		add( text, new[] { "Old", " text" }, new SegmentMetadata( 1, 0, 2, false ) );
		text.clear();
		add( text, new[] { " new" }, new SegmentMetadata( 1, 0, 1, true ) );

		Assert.Equal( " new", Encoding.UTF8.GetString( text.fullText() ) );
		Assert.Equal( new[] { 0, 4 }, text.spans().wordIndex.ToArray() );
		Assert.Equal( (1, 0, 1, true), text.segments.ToArray().Select( s => (s.id, s.wordBegin, s.wordsCount, s.mutable) ).Single() );
	}

	sealed class Segments : LiveSegmentsCollection, iLiveSegmentPrefs
	{
		public Segments() : base( 2 ) { }
		protected override iLiveSegmentPrefs liveSegmentPrefs => this;
		SegmentViewPrefs iLiveSegmentPrefs.load() => default;
		void iLiveSegmentPrefs.save( in SegmentViewPrefs viewPrefs ) { }
		public void newSession() => clearCaptureText();
	}

	/// <summary>
	/// Live text as the views get it: a segment the engine extends replaces the last item, old
	/// segments are dropped past the limit, and filtered words are copied only when shown.
	/// </summary>
	[Fact]
	public void liveSegments()
	{
		var live = new Segments();
		live.onNewText( batch( new[] { "Hi", " there" }, new[] { new SegmentMetadata( 7, 0, 2, true ) }, good: 1 ) );
		LiveSegment first = live.segments.Single();
		live.onNewText( batch( new[] { " all" }, new[] { new SegmentMetadata( 7, 0, 1, false ) } ) );
		Assert.NotSame( first, live.segments.Single() );
		string nl = Environment.NewLine;
		Assert.Equal( "Hi all" + nl, live.collectFinalText() );
		live.segmentPrefsVm.showFilteredOut = true;
		Assert.Equal( "Hi there all" + nl, live.collectFinalText() );

		live.onNewText( batch( new[] { " Next", " one" }, new[] { new SegmentMetadata( 8, 0, 1, false ), new SegmentMetadata( 9, 1, 1, true ) } ) );
		// Ids start over in a new session, so this 9 is a new segment
		live.newSession();
		live.onNewText( batch( new[] { " again" }, new[] { new SegmentMetadata( 9, 0, 1, true ) } ) );
		Assert.Equal( $"one{nl}again{nl}", live.collectFinalText() );
		live.clear();
		Assert.Empty( live.segments );
	}

	[Theory]
	[InlineData( WordStatus.Good, new string[ 0 ] )]
	[InlineData( WordStatus.CombinedRule, new[] { "combined rule" } )]
	[InlineData( WordStatus.TextVAD | WordStatus.ZeroDuration | WordStatus.TokensProbability,
		new[] { "zero duration", "low tokens probability", "text voice activity" } )]
	public void filterReasons( WordStatus status, string[] expected )
	{
		Assert.Equal( expected, LiveCaptureFilters.reasons( status ) );
	}

	/// <summary>
	/// The chat threshold is stored as u8.8 fixed point: rounded, kept in 1..255, and 0 reads as 0.5.
	/// </summary>
	[Theory]
	[InlineData( 0.4f, 102, 0.3984375f )]
	[InlineData( 1.0f, 255, 0.99609375f )]
	[InlineData( 0.0f, 1, 0.00390625f )]
	[InlineData( -1.0f, 1, 0.00390625f )]
	public void voiceThreshold( float value, byte stored, float readBack )
	{
		Assert.Equal( stored, GameChatOptions.voiceThresholdByte( value ) );
		Assert.Equal( readBack, GameChatOptions.voiceThresholdFloat( stored ) );
		Assert.Equal( 0.5f, GameChatOptions.voiceThresholdFloat( 0 ) );
	}
}
