/*
 * Finds ModelDownloader.exe beside the running assembly once, hides the launch control when it is
 * absent, and starts it on request.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;

namespace EngineCommon.ViewModels {
public sealed class DownloaderVM {
	readonly string? exe;
	public Visibility visible => exe==null ? Visibility.Collapsed : Visibility.Visible;

	public DownloaderVM() {
		exe = findBinary();
	}

	static string? findBinary() {
		var assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		var fn =  Path.Combine(assemblyFolder, "ModelDownloader.exe");
		return File.Exists(fn) ? fn : null;
	}

	public void launch(bool ignoreCursor) {
		// Checks again in case the file was removed after construction.
		if( exe==null || !File.Exists(exe) )
			return;
		// Unless ignoreCursor is set, the tool gets /MousePointer as its command line.
		var psi = ignoreCursor ? new ProcessStartInfo(exe) :  new ProcessStartInfo(exe, "/MousePointer");
		psi.WindowStyle = ProcessWindowStyle.Normal;
		psi.UseShellExecute = false;
		using var p = Process.Start(psi);
	}
}
}
