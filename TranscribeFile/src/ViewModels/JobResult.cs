using System;
using System.Text;

namespace TranscribeFile.ViewModels {
	using EngineCommon;

	/// <summary>
	/// Counts and times of a finished batch job.
	/// </summary>
	sealed class JobResult {
		public int inputs;
		public int decoded;
		public int transcribed;
		public TimeSpan totalAudio;
		/// <summary>
		/// Excludes the time the user spent choosing audio streams.
		/// </summary>
		public TimeSpan elapsed;

		/// <summary>
		/// The message shown when the job completes.
		/// </summary>
		public string summary() {
			var sb = new StringBuilder();
			if ( transcribed == inputs )
				sb.AppendFormat( "Transcribed {0} input {1}.", inputs, inputs == 1 ? "file" : "files" );
			else
				sb.AppendFormat( "Transcribed {0} out of {1} input files; see the list for the others.", transcribed, inputs );
			sb.AppendLine();
			sb.Append( "Audio duration: " );
			sb.AppendLine( SharedUtils.print( totalAudio ) );
			sb.Append( "Elapsed time: " );
			sb.AppendLine( SharedUtils.print( elapsed ) );
			sb.Append( "Relative speed: " );
			TranscribeFileUtils.appendSpeedRatio( sb, totalAudio, elapsed );
			return sb.ToString();
		}
	}
}
