namespace TranscribeFile.ViewModels {
	using EngineCommon.Audio;

	/// <summary>
	/// An input file with several audio tracks, waiting for the user to pick one.
	/// </summary>
	readonly struct PendingStreamItem {
		public PendingStreamItem( InputFileVM item, int rsi, iAudioTrack[] tracks ) {
			this.item = item;
			this.rsi = rsi;
			this.tracks = tracks;
		}

		public readonly InputFileVM item;
		/// <summary>
		/// Index of the file among the job's inputs.
		/// </summary>
		public readonly int rsi;
		public readonly iAudioTrack[] tracks;
	}
}
