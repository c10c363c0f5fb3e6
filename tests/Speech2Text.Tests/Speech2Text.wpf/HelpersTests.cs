/*
 * Tests small helpers: packing a language code into a uint and back, reading MultiByte integers
 * from a stream, and finding licence errors anywhere in an exception chain. Inputs are written
 * inline; the MultiByte cases are hex strings turned into a MemoryStream. Each case checks a
 * result or the exception type thrown.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Cgml;
using EngineCommon;
using Whisper;
using Xunit;

namespace Speech2Text.Tests;

public class HelpersTests
{
	/// <summary>
	/// The engine reports languages packed little-endian; both managed packings must agree with it
	/// and with each other.
	/// </summary>
	[Theory]
	[InlineData( "en", 0x6E65u )]
	[InlineData( "abcd", 0x64636261u )]
	[InlineData( null, 0u )]
	public void languageIds( string? id, uint packed )
	{
		// The first character sits in the low byte: 'e' is 0x65 and 'n' is 0x6E, giving 0x6E65. A
		// null code packs to 0 and unpacks to null.
		Assert.Equal( packed, WhisperUtils.languageId( id ) );
		Assert.Equal( id, WhisperUtils.languageId( packed ) );
		Assert.Equal( id, new LanguageID( id ).ToString() );
	}

	[Fact]
	public void languageIdTooLong()
	{
		// Four characters fill the uint, so a fifth throws in both packings.
		Assert.Throws<ArgumentOutOfRangeException>( () => WhisperUtils.languageId( "abcde" ) );
		Assert.Throws<ArgumentOutOfRangeException>( () => new LanguageID( "abcde" ) );
	}

	static Stream hex( string s ) => new MemoryStream( Convert.FromHexString( s ) );

	[Theory]
	[InlineData( "81", 1u )]
	[InlineData( "4102", 258u )]
	[InlineData( "210203", 0x010203u )]
	[InlineData( "1A010203", 0x0A010203u )]
	[InlineData( "08DEADBEEF", 0xDEADBEEFu )]
	public void multiByteDecode( string bytes, uint expected )
	{
		// Each case has a different total length, from one byte up to five. "4102" yields 258,
		// which is 0x0102, and "08DEADBEEF" carries a full 32-bit value after its leading byte.
		Assert.Equal( expected, MultiByte.decode( hex( bytes ) ) );
	}

	[Theory]
	[InlineData( "81", 1L )]
	[InlineData( "0101020304050607", 0x01020304050607L )]
	public void multiByteDecodeLong( string bytes, long expected )
	{
		// The long form reaches a 56-bit value from an eight-byte input.
		Assert.Equal( expected, MultiByte.decodeLong( hex( bytes ) ) );
	}

	[Theory]
	[InlineData( "", typeof( EndOfStreamException ) )]
	[InlineData( "41", typeof( EndOfStreamException ) )]
	[InlineData( "08DEAD", typeof( EndOfStreamException ) )]
	[InlineData( "00", typeof( ArgumentOutOfRangeException ) )]
	public void multiByteBadInput( string bytes, Type error )
	{
		// An empty stream, or one that ends before the bytes its leading byte calls for, throws
		// EndOfStreamException; a leading zero byte throws ArgumentOutOfRangeException.
		Assert.Throws( error, () => MultiByte.decode( hex( bytes ) ) );
	}

	/// <summary>
	/// Signed ints, as COMException.HResult holds them.
	/// </summary>
	const int E_LICENSE = -2147009035, E_LICENSE_EXPIRED = -2144927139;

	/// <summary>
	/// Licence failures send the user to the licence helper wherever they sit in the chain.
	/// </summary>
	[Fact]
	public void licenseException()
	{
		// The code is found directly, inside a TypeInitializationException, and inside an
		// AggregateException inside a TargetInvocationException beside another error. Any other
		// HRESULT gives false.
		Assert.True( StartupUtils.licenseException( new COMException( "x", E_LICENSE ) ) );
		Assert.True( StartupUtils.licenseException( new TypeInitializationException( "EngineFactory", new COMException( "x", E_LICENSE_EXPIRED ) ) ) );
		Assert.True( StartupUtils.licenseException( new TargetInvocationException( new AggregateException( new IOException(), new COMException( "x", E_LICENSE ) ) ) ) );
		Assert.False( StartupUtils.licenseException( new AggregateException( new COMException( "x", -2147467259 ), new IOException() ) ) );
	}
}
