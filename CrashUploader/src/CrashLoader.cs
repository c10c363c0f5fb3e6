using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CrashUploader;

internal static class CrashLoader
{
	/// <summary>
	/// The folder where the speech-to-text programs pack their crash dumps.
	/// </summary>
	private static readonly string dumpFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Speech to Text", "Minidump");

	/// <summary>
	/// Full paths of the zips there; none when the folder is missing.
	/// </summary>
	public static IEnumerable<string> findCrashDumps()
	{
		if(!Directory.Exists(dumpFolder))
			return Enumerable.Empty<string>();
		return Directory.EnumerateFiles(dumpFolder, "*.zip");
	}
}
