/*
 * Tests the shared engine helpers: the text writers for each output format, the view models behind
 * the queue depth, shader model, shader flags and AMD bitcast options, and the failure-message
 * wrapper. Each test builds the object directly and drives it the way the UI or the batch job
 * would. It then checks either the state the object exposes or the bytes of the file it wrote.
 * View models get a NoReset whose updateCurrent does nothing. Output files go to the temp folder
 * and are deleted in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using Cgml;
using EngineCommon;
using EngineCommon.ViewModels;
using Xunit;

namespace Speech2Text.Tests;

public class EngineCommonTests
{
	/// <summary>
	/// Minimal iTextSegment for feeding the writers; a zero-length text is what the writers see as
	/// an empty segment.
	/// </summary>
	sealed record Segment( TimeSpan start, TimeSpan end, string segmentText ): iTextSegment
	{
		public bool isTextEmpty => segmentText.Length == 0;
	}

	/// <summary>
	/// What the batch job writes, one file per output format: a segment, an empty one, and one
	/// past 24 hours.
	/// </summary>
	[Theory]
	[InlineData( 0, "txt", "Hello\n\nLate\n" )]
	[InlineData( 1, "txt", "[00:00:01.500 --> 00:00:03.250]  Hello\n[00:00:04.000 --> 00:00:05.000]  \n[25:02:03.004 --> 25:02:04.000]  Late\n" )]
	[InlineData( 2, "srt", "1\n00:00:01,500 --> 00:00:03,250\nHello\n\n2\n25:02:03,004 --> 25:02:04,000\nLate\n\n" )]
	[InlineData( 3, "vtt", "WEBVTT\n\n00:00:01.500 --> 00:00:03.250\nHello\n\n25:02:03.004 --> 25:02:04.000\nLate\n\n" )]
	public void outputFormats( int index, string extension, string expected )
	{
		// The index picks from supportedFormats in declared order, so the cases depend on that
		// order; the extension check fails first if it shifts.
		TextDestinationItem format = TextDestinationItem.supportedFormats[ index ];
		Assert.Equal( extension, format.fileExtension );
		string path = Path.Combine( Path.GetTempPath(), $"s2t-{Guid.NewGuid()}.{extension}" );
		try
		{
			// The file is read back only after the using block has disposed the destination.
			using( iTextDestination dest = format.createFile( path ) )
			{
				dest.addSegment( new Segment( new TimeSpan( 0, 0, 0, 1, 500 ), new TimeSpan( 0, 0, 0, 3, 250 ), "Hello" ) );
				// This empty segment shows up as a blank line in plain txt and as a bare timestamp
				// line in timestamped txt, but srt and vtt skip it, and srt numbering stays 1, 2
				// with no gap.
				dest.addSegment( new Segment( TimeSpan.FromSeconds( 4 ), TimeSpan.FromSeconds( 5 ), "" ) );
				// 1 day 1 h 2 min 3 s 4 ms, so the hours field must read 25 rather than wrap to
				// 01.
				dest.addSegment( new Segment( new TimeSpan( 1, 1, 2, 3, 4 ), new TimeSpan( 1, 1, 2, 4 ), "Late" ) );
			}
			byte[] bytes = File.ReadAllBytes( path );
			// Every format begins with the UTF-8 byte-order mark.
			Assert.Equal( new byte[] { 0xEF, 0xBB, 0xBF }, bytes.Take( 3 ) );
			// The expected text uses \n and is converted to Environment.NewLine, so the writers
			// must use the platform line ending.
			Assert.Equal( expected.Replace( "\n", Environment.NewLine ), File.ReadAllText( path ) );
		}
		finally
		{
			File.Delete( path );
		}
	}

	sealed class NoReset: iPrefsReset
	{
		public void updateCurrent() { }
	}

	/// <summary>
	/// The queue depth shown is the wanted one clamped to the backend's range; the wanted one
	/// survives a backend change.
	/// </summary>
	[Theory]
	[InlineData( GpuBackend.Direct3D12, 100, 2, 64, 64 )]
	[InlineData( GpuBackend.Direct3D12, 1, 2, 64, 2 )]
	[InlineData( GpuBackend.Direct3D12, 0, 2, 64, 64 )]
	[InlineData( GpuBackend.Direct3D11, 100, 1, 128, 100 )]
	public void queueDepthRange( GpuBackend backend, int desired, int min, int max, int display )
	{
		// Setting the backend twice checks that the wanted depth survives a switch: under
		// Direct3D12 the range is 2..64, so 100 shows 64, 1 shows 2 and 0 shows the maximum, 64.
		// Under Direct3D11 (1..128) the same 100 shows as 100 again.
		var vm = new QueueDepthVM( new NoReset() );
		vm.reset( desired );
		vm.setBackend( GpuBackend.Direct3D12 );
		vm.setBackend( backend );
		Assert.Equal( (min, max, display), (vm.minimum, vm.maximum, vm.display) );
	}

	[Theory]
	[InlineData( 500, 64, false, true )]
	[InlineData( 0, 2, true, false )]
	[InlineData( 10, 10, true, true )]
	public void queueDepthTypedValueClamped( int typed, int display, bool canInc, bool canDec )
	{
		var vm = new QueueDepthVM( new NoReset() );
		// A typed value is clamped only when focus leaves. With these results the default range is
		// 2..64, so 500 becomes 64 and 0 becomes 2, and desired follows the clamped value. canInc
		// is false at the top, canDec is false at the bottom, and both are true at 10.
		vm.display = typed;
		vm.onLostFocus();
		Assert.Equal( (display, display, canInc, canDec), (vm.display, vm.desired, vm.canInc, vm.canDec) );
	}

	/// <summary>
	/// An exact match wins, else the highest model below the wanted one; "max" is the empty one.
	/// </summary>
	[Theory]
	[InlineData( 0x62, "6.2" )]
	[InlineData( 0x63, "6.2" )]
	[InlineData( 0, "max" )]
	public void shaderModelChoice( int desired, string expected )
	{
		var vm = new ShaderModelVM( new NoReset() );
		// ShaderModel.empty is listed too; its item prints as "max".
		vm.updateAvailable( new[] { ShaderModel.empty, new ShaderModel( 5, 0 ), new ShaderModel( 6, 0 ), new ShaderModel( 6, 2 ), new ShaderModel( 6, 4 ) }
			.Select( sm => new ShaderModelItem( sm ) ).ToArray() );
		// 0x62 matches the 6.2 item exactly. 0x63 has no item, so the highest one below it, 6.2,
		// is chosen. 0 is the empty model.
		vm.reset( (ShaderModel)(byte)desired );
		Assert.True( vm.enabled );
		Assert.Equal( expected, vm.selectedItem.ToString() );
	}

	[Theory]
	[InlineData( GpuBackend.Direct3D12, 0x64, true )]
	[InlineData( GpuBackend.Direct3D12, 0, true )]
	[InlineData( GpuBackend.Direct3D12, 0x60, false )]
	[InlineData( GpuBackend.Vulkan, 0x66, false )]
	public void shaderFlags( GpuBackend backend, int shaderModel, bool enabled )
	{
		// Backend and shader model are set before reset(3). On Direct3D12 the option is enabled
		// for 0x64 and for the empty model but not for 0x60; on Vulkan it is disabled. blas4sm62
		// reads the same as enabled.
		var vm = new ShaderFlagsVM( new NoReset() );
		vm.setBackend( backend );
		vm.setShaderModel( (ShaderModel)(byte)shaderModel );
		vm.reset( 3 );
		Assert.Equal( enabled, vm.enabled );
		Assert.Equal( enabled, vm.blas4sm62 );
		vm.blas4sm62 = false;
		// In every case clearing blas4sm62 takes the reset value 3 down to 2, so its bit is worth
		// 1 and the other bit is kept.
		Assert.Equal( 2, vm.flags );
	}

	/// <summary>
	/// While disabled the option reads "Not applicable" and ignores writes; the combo box writing
	/// back during the item swap does not change the kept value.
	/// </summary>
	[Fact]
	public void amdBitcast()
	{
		var vm = new AmdBitcastVM( new NoReset() );
		// Before setEnabled there is a single "Not applicable" item, and selecting a real enum
		// value leaves it in place.
		Assert.Equal( "Not applicable", Assert.Single( vm.items ) );
		vm.reset( EngineCommon.Options.AmdFp16Bitcast.Disabled );
		vm.selectedItem = EnumItem<EngineCommon.Options.AmdFp16Bitcast>.reflect()[ 1 ];
		Assert.Equal( "Not applicable", vm.selectedItem );

		// Stands in for a combo box that writes its first item back while the item list is
		// swapped.
		vm.PropertyChanged += ( s, e ) => vm.selectedItem = vm.items[ 0 ];
		// After enabling, the three real values appear. The kept value is still the one given to
		// reset, not the item the handler wrote back.
		vm.setEnabled( true );
		Assert.Equal( 3, vm.items.Length );
		Assert.Equal( EngineCommon.Options.AmdFp16Bitcast.Disabled, vm.desiredValue );
		Assert.Equal( "Disabled", vm.selectedItem.ToString() );
	}

	/// <summary>
	/// The message of a failed type initializer is the inner one.
	/// </summary>
	[Theory]
	[InlineData( "", false, "What failed." )]
	[InlineData( "One.\r\n\r\nTwo. Three", false, "What failed.\nOne.\nTwo.\nThree" )]
	[InlineData( "No engine.", true, "What failed.\nNo engine." )]
	public void failMessage( string message, bool typeInitializer, string expected )
	{
		// The prefix line comes first, and an empty message adds nothing after it. "\r\n\r\n"
		// collapses to one break, and "Two. Three" is split after the sentence end. A
		// TypeInitializationException contributes only its inner message.
		Exception ex = new Exception( message );
		if( typeInitializer )
			ex = new TypeInitializationException( "EngineCommon.EngineFactory", ex );
		Assert.Equal( expected, LineWrapper.failMessage( "What failed.", ex ) );
	}

	[Fact]
	public void failMessageWrapsLongLines()
	{
		// Forty four-digit numbers joined by spaces make a 199-character message, which must wrap
		// over several lines.
		string message = string.Join( " ", Enumerable.Range( 1000, 40 ) );
		string result = LineWrapper.failMessage( "What failed.", new Exception( message ) );
		string[] lines = result.Split( '\n' );
		Assert.True( lines.Length > 2 );
		Assert.All( lines, l => Assert.True( l.Length <= 80 ) );
		// Breaks fall only at spaces, so joining the lines after the prefix with spaces gives back
		// the message exactly.
		Assert.Equal( message, string.Join( " ", lines.Skip( 1 ) ) );
	}
}
