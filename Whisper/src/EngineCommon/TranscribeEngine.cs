using System;
using EngineCommon.Audio;

namespace EngineCommon
{
	/// <summary>
	/// A loaded model, either Whisper or Voxtral; disposing it releases the native engine.
	/// </summary>
	public sealed class TranscribeEngine: IDisposable
	{
		/// <summary>
		/// Null unless the model is a Whisper one.
		/// </summary>
		public Whisper.iWhisperTranscribe whisper { get; } = null!;
		/// <summary>
		/// Null unless the model is a Voxtral one.
		/// </summary>
		public Voxtral.iVoxtralTranscribe voxtral { get; } = null!;

		public bool isWhisper => whisper != null;
		public bool isVoxtral => voxtral != null;

		internal TranscribeEngine(Whisper.iWhisperTranscribe whisper)
		{
			this.whisper = whisper;
		}
		internal TranscribeEngine(Voxtral.iVoxtralTranscribe voxtral)
		{
			this.voxtral = voxtral;
		}

		public void Dispose()
		{
			whisper?.Dispose();
			voxtral?.Dispose();
		}

		/// <summary>
		/// The audio tracks of a media file, without decoding it.
		/// </summary>
		public iAudioTrack[] audioFileInfo(string path, out TimeSpan duration)
		{
			iAudioTrack[] tracks = Array.Empty<iAudioTrack>();
			// The engine calls this during audioFileInfo; the records it points at are only valid
			// until the callback returns, so the tracks copy them.
			pfnAudioTracks pfn = (IntPtr rsi, int count, IntPtr pv) =>
			{
				try
				{
					tracks = AudioTrackInterop.createTracks(rsi, count);
					return 0;
				}
				catch( Exception ex )
				{
					return ex.HResult;
				}
			};
			long ticks = isWhisper ? whisper.audioFileInfo(path, pfn, IntPtr.Zero) : voxtral.audioFileInfo(path, pfn, IntPtr.Zero);
			duration = new TimeSpan(ticks);
			return tracks;
		}

		internal Stats.iPerformanceStats getPerformanceStats()
		{
			return isWhisper ? whisper.getPerformanceStats() : voxtral.getPerformanceStats();
		}
	}
}
