using System;
using System.Globalization;
using System.Runtime.InteropServices;
using EngineCommon.Audio;
using Xunit;

namespace Speech2Text.Tests;

public class EngineCommonNativeTests
{
	/// <summary>
	/// A track record as the engine hands it to selectAudioTrack: native strings that are freed once
	/// the callback returns. The description is what stream selection shows and compares.
	/// </summary>
	[Theory]
	[InlineData( "Commentary", "English", 44100, 2, "aac", "#1: Commentary, English, 44.1 kHz stereo aac" )]
	[InlineData( " ", null, 22050, 6, "ac3", "#1: 22.1 kHz 5.1 surround ac3" )]
	[InlineData( null, "fr", 0, 3, "opus", "#1: fr, 3 channels opus" )]
	public void trackDescription( string? name, string? language, int sampleRate, byte channels, string? codec, string expected )
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		IntPtr pName = Marshal.StringToHGlobalUni( name );
		IntPtr pLanguage = Marshal.StringToHGlobalUni( language );
		IntPtr pCodec = Marshal.StringToHGlobalUni( codec );
		iAudioTrack track;
		try
		{
			track = new AudioTrackInterop( pName, pLanguage, pCodec, sampleRate, 1, channels ).createTrack();
		}
		finally
		{
			release( pName );
			release( pLanguage );
			release( pCodec );
		}

		try
		{
			Assert.Equal( expected, track.ToString() );
			Assert.Equal( (name, language, codec), (track.name, track.language, track.codec) );
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}

		// Blank the text first, so a track that kept the pointers would read empty strings.
		static void release( IntPtr p )
		{
			if( p != IntPtr.Zero )
				Marshal.WriteInt16( p, 0 );
			Marshal.FreeHGlobal( p );
		}
	}
}
