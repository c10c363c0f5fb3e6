namespace EngineCommon.Audio
{
	/// <summary>
	/// Managed copy of a native track record, which stays valid after the engine's callback
	/// returns.
	/// </summary>
	internal sealed class AudioTrack : iAudioTrack
	{
		public string name { get; }
		public string language { get; }
		public string codec { get; }
		public int sampleRate { get; }
		public byte channels { get; }
		public int stream { get; }

		public AudioTrack(in AudioTrackInterop track)
		{
			name = track.name;
			language = track.language;
			codec = track.codec;
			sampleRate = track.sampleRate;
			channels = track.channels;
			stream = track.stream;
		}

		/// <summary>
		/// Shown in the track selection, and compared there to find the same track in every file.
		/// </summary>
		public override string ToString() => this.formatDescription();
	}
}
