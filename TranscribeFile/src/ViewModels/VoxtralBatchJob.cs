using System;
using System.Collections.Generic;
using System.Text;

namespace TranscribeFile.ViewModels {
	using EngineCommon;
	using EngineCommon.Audio;
	using EngineCommon.Progress;
	using Voxtral;

	/// <summary>
	/// Transcribes the files of a batch with a Voxtral model: the words of each segment become one segment
	/// of the output file.
	/// </summary>
	sealed class VoxtralBatchJob: BatchJob, iTextSink {
		public VoxtralBatchJob( TranscribeVM vm ): base( vm ) {
			sinkInterop = this.interopSink();
		}

		readonly iTextSinkInterop2 sinkInterop;

		protected override void transcribeFile( string path, iEngineOptions optionsOrNull ) {
			VoxtralFileOptions options = ( (VoxtralOptions)fileOptions ).options;
			text.Clear();
			segmentStart = TimeSpan.Zero;
			transcribe.voxtral.transcribeFile( ref options, sinkInterop, path );
		}

		// UTF-8 of the words since the last segment ended
		readonly List<byte> text = new List<byte>();
		TimeSpan segmentStart;

		bool iTextSink.shouldCancel => cancelJob.IsCancellationRequested;

		TextCallbackFlags iTextSink.callbackFlags =>
			TextCallbackFlags.Words | TextCallbackFlags.Segments | TextCallbackFlags.FileBegin | TextCallbackFlags.ProgressUpdates;

		void iTextSink.word( uint sn, ReadOnlySpan<byte> utf8, in WordMetadata meta ) {
			text.AddRange( utf8 );
		}

		void iTextSink.segmentEdge( bool begin, TimeSpan timestamp ) {
			throwWhenCancelled();
			// As in the test view, words are kept until the segment ends
			if ( !begin ) {
				destination.addSegment( new Segment( segmentStart, timestamp, Encoding.UTF8.GetString( text.ToArray() ) ) );
				text.Clear();
			}
			segmentStart = timestamp;
		}

		sealed class Segment: iTextSegment {
			public Segment( TimeSpan start, TimeSpan end, string text ) {
				this.start = start;
				this.end = end;
				segmentText = text.Trim();
			}

			public TimeSpan start { get; }
			public TimeSpan end { get; }
			public string segmentText { get; }
			public bool isTextEmpty => segmentText.Length == 0;
		}

		// Tokens are not requested
		void iTextSink.textToken( uint sn, ReadOnlySpan<byte> utf8, float prob, bool validUtf8 ) => throw new NotSupportedException();
		void iTextSink.specialToken( uint sn, SpecialToken known, float prob, ushort raw ) => throw new NotSupportedException();

		void iTextSink.onAudioInfo( iAudioTrack audioTrack, iFileProgress fileProgress ) {
			progress.fileProgress.setSource( fileProgress );
		}

		int iTextSink.selectAudioTrack( iAudioTrack[] tracks ) => selectAudioTrack( tracks );

		void iTextSink.onFileBegin( TimeSpan duration ) => onFileBegin( duration );

		// Audio up to there is transcribed
		void iTextSink.progressAudio( TimeSpan completed ) => ( (Whisper.iTextProgressSink)this ).onWindowEnd( completed );

		void iTextSink.progressLanguage( TimeSpan completed ) {
			// ignore
		}
	}
}
