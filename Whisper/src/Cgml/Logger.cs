using System;
using System.Diagnostics;

namespace Cgml
{
	/// <summary>
	/// Writes warnings to the trace listeners, e.g. a debugger's output window.
	/// </summary>
	static class Logger
	{
		public static void Warning(string message)
		{
			Trace.TraceWarning(message);
		}

		public static void logWarning(Exception ex, string what)
		{
			Warning($"{what}: {ex}");
		}
	}
}
