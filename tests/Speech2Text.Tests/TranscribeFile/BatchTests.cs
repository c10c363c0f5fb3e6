/*
 * Tests the parts of the batch job around the engine: choosing an audio stream per input file,
 * naming output text files, collecting input files and wording the final summary. Tracks are built
 * through AudioTrackInterop.createTrack, the same path as those the engine reports.
 * StreamSelectionVM.create picks a single, collapsed or table view from the pending items.
 * makeResult then gives the chosen stream numbers in item order.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using EngineCommon.Audio;
using TranscribeFile;
using TranscribeFile.ViewModels;
using Xunit;

namespace Speech2Text.Tests;

public class BatchTests
{
	/// <summary>
	/// A track as the engine reports it, through the same record the batch job copies.
	/// </summary>
	static iAudioTrack track( int stream, string language )
	{
		// Both strings are freed as soon as createTrack returns, so the tests read only what the
		// track copied.
		IntPtr lang = Marshal.StringToHGlobalUni( language ), codec = Marshal.StringToHGlobalUni( "aac" );
		try
		{
			return new AudioTrackInterop( 0, lang, codec, 48000, stream, 2 ).createTrack();
		}
		finally
		{
			Marshal.FreeHGlobal( lang );
			Marshal.FreeHGlobal( codec );
		}
	}

	static PendingStreamItem pending( InputFilesVM list, int rsi, params iAudioTrack[] tracks )
	{
		// Each rsi gets its own folder under the temp path but the same file name; the pending
		// item wraps the entry just added.
		list.add( new[] { Path.Combine( Path.GetTempPath(), "in" + rsi, "talk.mkv" ) } );
		return new PendingStreamItem( list.collection.Last(), rsi, tracks );
	}

	[Fact]
	public void streamSelectionSingle()
	{
		var list = new InputFilesVM();
		// One file with several tracks out of 5 gives the single view.
		var vm = StreamSelectionVM.create( new[] { pending( list, 3, track( 1, "eng" ), track( 2, "ger" ) ) }, 5 );

		var single = Assert.IsType<StreamSelectionSingleVM>( vm );
		Assert.Equal( "talk.mkv", single.item.name );
		// No track is chosen yet, so not all are selected.
		Assert.False( vm.allSelected() );
		single.item.selectedTrack = single.item.tracks[ 1 ];
		// The result is the chosen track's stream number, 2, not its index.
		Assert.Equal( new[] { 2 }, vm.makeResult() );
		// An empty item list throws.
		Assert.Throws<ArgumentOutOfRangeException>( () => StreamSelectionVM.create( Array.Empty<PendingStreamItem>(), 1 ) );
	}

	/// <summary>
	/// The same tracks in another order, or another letter case, collapse into one choice, which maps to
	/// the track of that description in each file.
	/// </summary>
	[Fact]
	public void streamSelectionCollapsed()
	{
		var list = new InputFilesVM();
		var items = new[]
		{
			pending( list, 0, track( 1, "eng" ), track( 2, "ger" ) ),
			pending( list, 2, track( 2, "GER" ), track( 1, "ENG" ), track( 2, "ger" ) ),
		};
		// The second file lists the same descriptions reordered, in upper case and once more, yet
		// collapses to one choice. The header counts these 2 files against 3 in total.
		var vm = StreamSelectionVM.create( items, 3 );

		var collapsed = Assert.IsType<StreamSelectionCollapsedVM>( vm );
		Assert.StartsWith( "2 out of 3 files", vm.header );
		collapsed.item.selectedTrack = collapsed.item.tracks[ 1 ];
		// Index 1 is the "ger" choice, which maps to stream 2 in both files.
		Assert.Equal( new[] { 2, 2 }, vm.makeResult() );
	}

	[Fact]
	public void streamSelectionTable()
	{
		var list = new InputFilesVM();
		var items = new[]
		{
			pending( list, 0, track( 1, "eng" ), track( 2, "ger" ) ),
			pending( list, 1, track( 1, "eng" ), track( 3, "fra" ) ),
		};
		// Different track sets cannot collapse, so each file gets its own row.
		var vm = StreamSelectionVM.create( items, 2 );

		var table = Assert.IsType<StreamSelectionTableVM>( vm );
		Assert.StartsWith( "All 2 input files", vm.header );
		table.items[ 1 ].selectedTrack = table.items[ 1 ].tracks[ 1 ];
		// allSelected holds only once every row has a choice; the result follows item order: 1 for
		// the first file, 3 for the second.
		Assert.False( vm.allSelected() );
		table.items[ 0 ].selectedTrack = table.items[ 0 ].tracks[ 0 ];
		Assert.True( vm.allSelected() );
		Assert.Equal( new[] { 1, 3 }, vm.makeResult() );
	}

	/// <summary>
	/// Beside the input without an output folder; inputs of one name get numbered names.
	/// </summary>
	[Fact]
	public void textPath()
	{
		string a = Path.Combine( "a", "Talk.mp3" ), b = Path.Combine( "b", "talk.wav" );

		// Without a folder the text goes beside its input with the new extension; the input's
		// letter case is kept.
		var beside = new OutputTextNames( null, "srt" );
		Assert.Equal( Path.Combine( "a", "Talk.srt" ), beside.textPath( a ) );
		Assert.Equal( Path.Combine( "b", "talk.srt" ), beside.textPath( b ) );

		var names = new OutputTextNames( "out", "txt" );
		Assert.Equal( Path.Combine( "out", "Talk.txt" ), names.textPath( a ) );
		// In one folder "Talk" and "talk" clash regardless of case, so later inputs get (2), (3)
		// in the order they are asked for.
		Assert.Equal( Path.Combine( "out", "talk (2).txt" ), names.textPath( b ) );
		Assert.Equal( Path.Combine( "out", "talk (3).txt" ), names.textPath( Path.Combine( "c", "talk.mp4" ) ) );
	}

	/// <summary>
	/// A folder adds its media files, in name order and once each; a dropped or removed file leaves the rest.
	/// </summary>
	[Fact]
	public void inputFiles()
	{
		string dir = Directory.CreateTempSubdirectory().FullName;
		try
		{
			// notes.txt and the sub.wav directory must not be picked up; b.MP3 is matched despite
			// its upper-case extension.
			foreach( string name in new[] { "b.MP3", "a.wav", "notes.txt", "c.mkv" } )
				File.WriteAllText( Path.Combine( dir, name ), "" );
			Directory.CreateDirectory( Path.Combine( dir, "sub.wav" ) );

			var list = new InputFilesVM();
			// a.wav is added before the folder and is not added twice.
			list.add( new[] { Path.Combine( dir, "a.wav" ) } );
			list.addFolder( dir );
			Assert.Equal( new[] { "a.wav", "b.MP3", "c.mkv" }, list.collection.Select( f => f.name ) );

			// actRemove takes out only that entry.
			list.collection[ 1 ].actRemove();
			Assert.Equal( new[] { "a.wav", "c.mkv" }, list.collection.Select( f => f.name ) );
		}
		finally
		{
			Directory.Delete( dir, true );
		}
	}

	[Fact]
	public void jobSummary()
	{
		// The speed is totalAudio over elapsed, 90 s / 30 s = 3.00. Durations print as m:ss, so 90
		// s is 1:30.
		var result = new JobResult { inputs = 3, decoded = 3, transcribed = 2, totalAudio = TimeSpan.FromSeconds( 90 ), elapsed = TimeSpan.FromSeconds( 30 ) };
		Assert.Equal( "Transcribed 2 out of 3 input files; see the list for the others.\nAudio duration: 1:30\nElapsed time: 0:30\nRelative speed: 3.00 realtime",
			result.summary().ReplaceLineEndings( "\n" ) );
	}
}
