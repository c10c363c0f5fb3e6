/*
 * Mirrors a native record for one audio track: three UTF-16 string pointers, then sample rate,
 * stream index and channel count, in field order. createTracks views the engine's array of these
 * records as a span and builds one managed track per record through createTrack.
 */
namespace EngineCommon.Audio
{
	using System.Runtime.InteropServices;

	public readonly struct AudioTrackInterop
	{
		private readonly nint m_name;
		private readonly nint m_language;
		private readonly nint m_codec;
		public readonly int sampleRate;
		public readonly int stream;
		public readonly byte channels;


		/// <summary>
		/// Each read converts the native pointer again, so these strings can only be read while the
		/// engine keeps that memory alive.
		/// </summary>
		public string name { get { return Marshal.PtrToStringUni(m_name); } }
		public string language { get { return Marshal.PtrToStringUni(m_language); } }
		public string codec { get { return Marshal.PtrToStringUni(m_codec); } }

		public AudioTrackInterop(nint name, nint language, nint codec, int sampleRate, int stream, byte channels)
		{
			m_name = name;
			m_language = language;
			m_codec = codec;
			this.sampleRate = sampleRate;
			this.stream = stream;
			this.channels = channels;
		}

		public iAudioTrack createTrack() { return new AudioTrack(this); }

		/// <summary>
		/// Managed tracks of the engine's array of records, copied while the records are valid.
		/// </summary>
		public static unsafe iAudioTrack[] createTracks(nint tracks, int count)
		{
			var span = new System.ReadOnlySpan<AudioTrackInterop>((void*)tracks, count);
			var arr = new iAudioTrack[count];
			for (int i = 0; i < count; i++)
				arr[i] = span[i].createTrack();
			return arr;
		}
	}
}
