/*
 * Maps a "save crash dumps" checkbox onto the inverted disableCrashDumps registry value. When the
 * same value name under the machine key is true, the checkbox is locked off and save does nothing.
 * It also shows the folder button when the minidump folder holds a .dmp or .zip file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace EngineCommon.ViewModels {
public sealed class DisableCrashDumpsVM {
	const string valName = "disableCrashDumps";
	public bool enabled { get; }
	public bool isChecked { get; set; }
	public string tooltip { get; }
	public Visibility visFolder { get; }
	private string folder {get;}

	internal DisableCrashDumpsVM() {
		if( isAdminDisabled() ) {
			enabled = false;	// disable the preference
			isChecked = false;
			tooltip = "Crash dumps have been disabled by an administrator.\r\nConsult the “Optimal Privacy Setup” section of the user guide on how to change the preference.";
		} else {
			enabled = true;
			// The checkbox is the inverse of the stored disable flag.
			isChecked = !RegistryExt.getBool(WhisperRegistry.key, valName);
			tooltip = "Saves a minidump – a memory snapshot – if the software crashes, to help diagnose the problem.\r\nIts contents can’t be predicted in advance, and may include some private data that was in memory at the time.\r\nThe file stays on your computer unless you choose to upload it.";
		}
		folder = localPath();
		visFolder = anyDumps(folder) ? Visibility.Visible : Visibility.Collapsed;
	}

	internal void save() {
		if( !enabled )
			return;
		// Writes the inverse back, so a checked box stores false.
		RegistryExt.setBool(WhisperRegistry.key, valName, !isChecked);
	}

	internal void openFolder() {
		if( Directory.Exists(folder) ) {
			var psi = new ProcessStartInfo();
			psi.FileName = folder;
			psi.Verb = "explore";
			psi.UseShellExecute = true;
			using var p = Process.Start(psi);
		}
	}

	static bool isAdminDisabled() {
		using var key = WhisperRegistry.localMachineKey();
		return key?.getBool(valName)==true;
	}

	internal static string localPath() {
		// This is the same folder that CrashDumpVM scans for archives.
		return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Speech to Text", "Minidump");
	}

	static bool anyDumps(string folder) {
		if( !Directory.Exists(folder) )
			return false;
		foreach( var fn in Directory.EnumerateFiles(folder) ) {
			var ext = Path.GetExtension(fn);
			// Extensions match case-insensitively, and the first match ends the scan.
			if( !string.IsNullOrEmpty(ext) && ( ext.Equals(".dmp", StringComparison.OrdinalIgnoreCase) || ext.Equals(".zip", StringComparison.OrdinalIgnoreCase) ) )
				return true;
		}
		return false;
	}
}
}
