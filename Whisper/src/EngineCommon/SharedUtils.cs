using System;

namespace EngineCommon
{
	public static class SharedUtils
	{
		/// <summary>
		/// "m:ss" below an hour, "h:mm:ss" from an hour on, e.g. "3:07" and "1:02:03".
		/// </summary>
		public static string print(TimeSpan ts)
			=> ts.TotalHours >= 1 ? $"{(int)ts.TotalHours}:{ts:mm\\:ss}" : ts.ToString(@"m\:ss");

		/// <summary>
		/// As print, with milliseconds: "0:03.250".
		/// </summary>
		public static string printPrecise(TimeSpan ts)
			=> ts.TotalHours >= 1 ? $"{(int)ts.TotalHours}:{ts:mm\\:ss\\.fff}" : ts.ToString(@"m\:ss\.fff");
	}
}
