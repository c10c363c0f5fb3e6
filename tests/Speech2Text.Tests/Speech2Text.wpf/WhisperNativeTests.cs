/*
 * Calls the Whisper text sink and live tokens filter through the native vtables their marshalers
 * build, with raw unmanaged function pointers as the engine would. Segment records and their
 * timestamp blob are laid out by hand in unmanaged memory, and the test checks the managed Segment
 * and WordTiming values that reach the program's sink. The last tests build TranscribeOptions, let
 * OptionsWrite produce the blob the engine reads, and compare its leading bit masks or its exact
 * bytes. GC.KeepAlive keeps the managed side reachable until the native calls are done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using EngineCommon;
using EngineCommon.Audio;
using EngineCommon.Progress;
using Whisper;
using Whisper.Capture;
using Whisper.Transcribe;
using Xunit;

namespace Speech2Text.Tests;

/// <summary>
/// The Whisper sinks called through their native vtables the way the engine calls them, and the
/// options blob the engine reads.
/// </summary>
public unsafe class WhisperNativeTests
{
	/// <summary>
	/// The HResult of InvalidOperationException, which the wrappers return when a managed callback
	/// throws one.
	/// </summary>
	const int E_INVALIDOPERATION = unchecked( (int)0x80131509 );

	/// <summary> A program-side sink, recording what TextSinkConsumer hands on </summary>
	sealed class RecordingSink : iTextSink, iTextProgressSink
	{
		public bool cancel;
		public Exception? fail;
		public readonly List<Segment> segments = new();
		public string? language;
		public TimeSpan? duration;
		public iAudioTrack[]? tracks;

		bool iTextSink.shouldCancel() => cancel;
		void iTextSink.onNewText( IReadOnlyList<Segment> s )
		{
			if( fail != null )
				throw fail;
			segments.AddRange( s );
		}
		void iTextSink.onAudioInfo( iAudioTrack audioTrack, iFileProgress fileProgress ) { }
		void iTextSink.onSpokenLanguage( string id, string name ) => language = id;
		int iTextSink.selectAudioTrack( iAudioTrack[] t )
		{
			tracks = t;
			return t.Length - 1;
		}
		void iTextProgressSink.onFileBegin( TimeSpan d ) => duration = d;
		void iTextProgressSink.onWindowBegin( TimeSpan begin, TimeSpan end ) { }
		void iTextProgressSink.onWindowEnd( TimeSpan end ) { }
	}

	sealed class FailingFilter : iLiveTokensFilter
	{
		LiveTokensFilters iLiveTokensFilter.getFilters() => throw new InvalidOperationException();
	}

	/// <summary> Function pointer in a vtable slot of a native COM object </summary>
	static nint slot( nint obj, int index ) => ( *(nint**)obj )[ index ];

	[Fact]
	public void textSinkSlots()
	{
		var sink = new RecordingSink();
		var consumer = new TextSinkConsumer( sink );
		// TextSinkConsumer sits between the native calls and the program's sink.
		nint obj = TextSinkInteropMarshal.toNative( consumer, false );

		// S_FALSE continues, S_OK cancels
		var shouldCancel = (delegate* unmanaged[Stdcall]<nint, int>)slot( obj, 3 );
		Assert.Equal( 1, shouldCancel( obj ) );
		sink.cancel = true;
		Assert.Equal( 0, shouldCancel( obj ) );

		// The first track has no name; the second carries "Commentary" and stream 2. The sink
		// picks the last one, so 1 comes back with HRESULT 0.
		var selectAudioTrack = (delegate* unmanaged[Stdcall]<nint, int*, AudioTrackInterop*, int, int>)slot( obj, 7 );
		nint name = Marshal.StringToHGlobalUni( "Commentary" );
		try
		{
			AudioTrackInterop* tracks = stackalloc AudioTrackInterop[ 2 ]
			{
				new AudioTrackInterop( 0, 0, 0, 44100, 1, 2 ),
				new AudioTrackInterop( name, 0, 0, 48000, 2, 6 ),
			};
			int chosen;
			Assert.Equal( 0, selectAudioTrack( obj, &chosen, tracks, 2 ) );
			Assert.Equal( 1, chosen );
		}
		finally
		{
			// Freed before the checks below, so the marshaled track must keep its own copy of the
			// name.
			Marshal.FreeHGlobal( name );
		}
		Assert.Equal( "Commentary", sink.tracks![ 1 ].name );
		Assert.Equal( 2, sink.tracks[ 1 ].stream );

		var onFileBegin = (delegate* unmanaged[Stdcall]<nint, long, int>)slot( obj, 8 );
		// 901_234_567 ticks come through unrounded.
		Assert.Equal( 0, onFileBegin( obj, 901_234_567 ) );
		Assert.Equal( TimeSpan.FromTicks( 901_234_567 ), sink.duration );

		// The packed LanguageID the engine reports comes back as the code
		var onSpokenLanguage = (delegate* unmanaged[Stdcall]<nint, uint, char*, int>)slot( obj, 6 );
		fixed( char* pName = "German" )
			Assert.Equal( 0, onSpokenLanguage( obj, WhisperUtils.languageId( "de" ), pName ) );
		Assert.Equal( "de", sink.language );

		// A sink exception comes back as its HRESULT
		sink.fail = new InvalidOperationException();
		var onNewText = (delegate* unmanaged[Stdcall]<nint, nint, int, int>)slot( obj, 4 );
		// onNewText still reaches the sink with no records, and the sink's exception comes back as
		// its HResult.
		Assert.Equal( E_INVALIDOPERATION, onNewText( obj, 0, 0 ) );
		// Keeps the consumer reachable until the native calls through obj are finished.
		GC.KeepAlive( consumer );
	}

	/// <summary> Header {seek, text bytes, index bytes, 0}, UTF-8 text, word offsets, metadata </summary>
	static byte[] timestampsBlob( int seek, params (string text, ushort start, ushort duration, WordStatus status)[] words )
	{
		var text = new List<byte>();
		var index = new List<int> { 0 };
		foreach( var w in words )
		{
			text.AddRange( Encoding.UTF8.GetBytes( w.text ) );
			index.Add( text.Count );
		}
		var ms = new MemoryStream();
		var bw = new BinaryWriter( ms );
		bw.Write( seek );
		bw.Write( text.Count );
		bw.Write( index.Count * 4 );
		bw.Write( 0 );
		bw.Write( text.ToArray() );
		foreach( int i in index )
			bw.Write( i );
		foreach( var w in words )
		{
			var m = new WordMetadataPacked();
			// The packed fields are readonly, so they are written through Unsafe.AsRef.
			Unsafe.AsRef( in m.startText ) = w.start;
			Unsafe.AsRef( in m.durationText ) = w.duration;
			Unsafe.AsRef( in m.probabilityText ) = 0.75f;
			Unsafe.AsRef( in m.status ) = w.status;
			// The record's raw bytes go straight into the blob.
			bw.Write( MemoryMarshal.AsBytes( new ReadOnlySpan<WordMetadataPacked>( in m ) ) );
		}
		return ms.ToArray();
	}

	[Fact]
	public void segmentsFromNativeRecords()
	{
		var sink = new RecordingSink();
		var consumer = new TextSinkConsumer( sink );
		nint obj = TextSinkInteropMarshal.toNative( consumer, false );
		var onNewText = (delegate* unmanaged[Stdcall]<nint, nint, int, int>)slot( obj, 4 );

		byte[] blob = timestampsBlob( 150, (" Hi", 0, 20, WordStatus.Good), (" thére", 25, 30, WordStatus.TextProbability) );
		int size = Marshal.SizeOf<SegmentInterop>();
		// The records live in unmanaged memory. StructureToPtr marshals each text string, and
		// DestroyStructure frees those strings before the block itself is freed. The blob stays
		// pinned only for the call.
		nint records = Marshal.AllocHGlobal( size * 2 );
		fixed( byte* pBlob = blob )
		{
			// 15_000_000 ticks is 1.5 s and 20_500_000 is 2.05 s; windowIndex passes through
			// unchanged.
			var first = new SegmentInterop { start = 15_000_000, end = 20_500_000, text = " Hi thére", timestamps = (nint)pBlob, timestampsLength = blob.Length, windowIndex = 3 };
			// Whitespace-only text with no timestamps blob: the segment counts as empty and has no
			// words.
			var second = new SegmentInterop { start = 20_500_000, end = 21_000_000, text = " ", windowIndex = 4 };
			Marshal.StructureToPtr( first, records, false );
			Marshal.StructureToPtr( second, records + size, false );
			Assert.Equal( 0, onNewText( obj, records, 2 ) );
			Marshal.DestroyStructure<SegmentInterop>( records );
			Marshal.DestroyStructure<SegmentInterop>( records + size );
			Marshal.FreeHGlobal( records );
		}
		// The segments keep their own copies
		Array.Clear( blob );

		Segment s = sink.segments[ 0 ];
		Assert.Equal( (TimeSpan.FromSeconds( 1.5 ), TimeSpan.FromSeconds( 2.05 ), " Hi thére", 3, false), (s.start, s.end, s.segmentText, s.windowIndex, s.isTextEmpty) );
		Assert.Equal( new[] { " Hi", " thére" }, s.words!.Select( w => w.text ) );
		WordTiming word = s.words![ 1 ];
		// 10 ms units from the seek position: 150 + 25 and 150 + 25 + 30
		Assert.Equal( (TimeSpan.FromSeconds( 1.75 ), TimeSpan.FromSeconds( 2.05 )), (word.start, word.end) );
		// The status and probability come from the packed metadata record.
		Assert.Equal( (WordStatus.TextProbability, 0.75f), (word.metadata.status, word.metadata.probabilityText) );
		// The raw UTF-8 bytes of " thére" are 7, because é takes two.
		Assert.Equal( 7, ( (iSegmentWords)s.words ).utf8Span( 1 ).Length );

		Assert.Equal( 2, sink.segments.Count );
		Assert.True( sink.segments[ 1 ].isTextEmpty );
		Assert.Null( sink.segments[ 1 ].words );
		GC.KeepAlive( consumer );
	}

	[Fact]
	public void liveTokensFilterSlot()
	{
		// The default filter must hand back exactly LiveTokensFilters.defaults().
		nint obj = LiveTokensFilterMarshal.toNative( LiveTokensDefaultFilter.defaultFilter, false );
		var getFilters = (delegate* unmanaged[Stdcall]<nint, LiveTokensFilters*, int>)slot( obj, 3 );
		LiveTokensFilters filters;
		Assert.Equal( 0, getFilters( obj, &filters ) );
		Assert.True( filters.equals( LiveTokensFilters.defaults() ) );

		var failing = new FailingFilter();
		obj = LiveTokensFilterMarshal.toNative( failing, false );
		getFilters = (delegate* unmanaged[Stdcall]<nint, LiveTokensFilters*, int>)slot( obj, 3 );
		// A throwing filter yields E_INVALIDOPERATION, and the output struct then has no filter
		// enabled.
		Assert.Equal( E_INVALIDOPERATION, getFilters( obj, &filters ) );
		Assert.False( filters.anyEnabledFilter );
		GC.KeepAlive( failing );
	}

	/// <summary>
	/// Each case modifies fresh options and gives the expected first two words of the blob, the
	/// options mask and the decoding mask. Defaults give 0x31F with decoding 0. Adding
	/// DecodingOptions sets 0x2000 in the first (0x231F) and fills the second.
	/// </summary>
	public static TheoryData<Action<TranscribeOptions>, uint, uint> optionMasks => new()
	{
		// temperatures, the three thresholds, conditionOnPreviousText, both punctuations
		{ o => { }, 0x31F, 0 },
		{ o => { o.compressionRatioThreshold = null; o.logprobThreshold = null; o.conditionOnPreviousText = false;
			o.wordTimestamps = true; o.initialPrompt = ""; o.debugLoggingFlags = eDebugLoggingFlags.Segments; }, 0x13A9, 0 },
		// suppressNonSpeechTokens, suppressBlank, maxInitialTimestamp, unicodeFilter
		{ o => o.decodingOptions = new DecodingOptions(), 0x231F, 0x1A80 },
		{ o => o.decodingOptions = new DecodingOptions { beamSize = 5, suppressBlank = false, withoutTimestamps = true, maxInitialTimestamp = null }, 0x231F, 0x1484 },
	};

	[Theory]
	[MemberData( nameof( optionMasks ) )]
	public void optionsBlobMasks( Action<TranscribeOptions> setup, uint options, uint decoding )
	{
		var o = new TranscribeOptions();
		setup( o );
		using var blob = OptionsWrite.write( o );
		// The blob converts to a pointer to its native buffer; the masks are its first two uints.
		uint* masks = (uint*)(nint)blob;
		Assert.Equal( (options, decoding), (masks[ 0 ], masks[ 1 ]) );
	}

	[Fact]
	public void optionsBlobValues()
	{
		var o = new TranscribeOptions
		{
			temperatures = new[] { 0.25f },
			compressionRatioThreshold = null,
			logprobThreshold = null,
			noSpeechThreshold = 0.5f,
			initialPrompt = "hé",
			prependPunctuations = "",
			appendPunctuations = ".",
			hallucinationSilenceThreshold = TimeSpan.FromSeconds( 2 ),
			clipTimestamps = new ClipSlice[ 1 ],
			debugLoggingFlags = eDebugLoggingFlags.SeekAndDecode,
			decodingOptions = new DecodingOptions { beamSize = 5, prompt = "p", maxInitialTimestamp = null, suppressNonSpeechTokens = false, suppressBlank = false, unicodeFilter = false },
		};
		var ms = new MemoryStream();
		var bw = new BinaryWriter( ms );
		// The expected layout follows the field order. The masks come first. Temperatures are
		// written as count 1 and then 0.25. The two null thresholds add no bytes, so 0.5 for
		// noSpeechThreshold follows directly.
		bw.Write( 0x3F39u );
		bw.Write( 0x24u );
		bw.Write( 1 );
		bw.Write( 0.25f );
		bw.Write( 0.5f );
		// Strings are a UTF-16 code-unit count followed by UTF-16 bytes: 2 for "hé", and just 0
		// for the empty prependPunctuations.
		bw.Write( 2 );
		bw.Write( Encoding.Unicode.GetBytes( "hé" ) );
		bw.Write( 0 );
		bw.Write( 1 );
		bw.Write( Encoding.Unicode.GetBytes( "." ) );
		// The hallucination threshold is written as ticks, and clipTimestamps as count 1 followed
		// by two zero longs for the default ClipSlice.
		bw.Write( TimeSpan.FromSeconds( 2 ).Ticks );
		bw.Write( 1 );
		bw.Write( 0L );
		bw.Write( 0L );
		bw.Write( (ushort)2 );
		// Decoding values follow: beam size 5, then the prompt "p" as count 1 and its bytes.
		bw.Write( 5 );
		bw.Write( 1 );
		bw.Write( Encoding.Unicode.GetBytes( "p" ) );
		byte[] expected = ms.ToArray();

		using var blob = OptionsWrite.write( o );
		// Only the first expected.Length bytes of the blob are compared.
		Assert.Equal( expected, new ReadOnlySpan<byte>( (void*)(nint)blob, expected.Length ).ToArray() );
	}
}
