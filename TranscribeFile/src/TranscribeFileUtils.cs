using System;
using System.Text;
using System.Threading.Tasks;

namespace TranscribeFile {
	static class TranscribeFileUtils {
		/// <summary>
		/// Completes when the task ends, however it ends; a null task counts as already completed.
		/// </summary>
		public static async Task ignoreFails( this Task? task ) {
			if ( task == null ) return;
			try {
				await task;
			} catch {
				// The failure or cancellation is the caller's business no more
			}
		}

		/// <summary>
		/// Appends audio length over processing time, e.g. "3.00 realtime" for 60 s of audio done in 20 s.
		/// </summary>
		public static void appendSpeedRatio( StringBuilder sb, TimeSpan audio, TimeSpan elapsed ) {
			double ratio = (double)audio.Ticks / (double)elapsed.Ticks;
			sb.AppendFormat( "{0:F2} realtime", ratio );
		}
	}
}
