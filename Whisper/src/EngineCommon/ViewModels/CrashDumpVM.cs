/*
 * Counts the zip archives in the local minidump folder, telling uploaded ones by an uploaded.bin
 * entry. It turns the counts into a caption, a tooltip and two visibilities for a menu item. One
 * shared instance is built on first use, and instance() reruns refresh once the cached result is
 * older than expiration. The hide-uploaded preference lives in the current user's registry: it is
 * reread on each refresh and written on each change.
 */
using EngineCommon.Views;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Windows;

namespace EngineCommon.ViewModels {
internal sealed class CrashDumpVM: PropertyChangedBase {
	readonly struct DumpStats {
		public readonly int total, uploaded;
		public string label { get; }
		public string tooltip { get; }
		public bool anyPending => uploaded < total;

		public DumpStats(int total, int uploaded) {
			this.total = total;
			this.uploaded = uploaded;
			string dumps = MiscUtils.pluralString(total, "crash dump");
			string sfx;
			// With 3 dumps of which 1 is uploaded, the suffix is ", 2 new". With none uploaded it
			// is ", local", and with all uploaded there is no suffix.
			if( anyPending ) sfx = ( uploaded == 0 ) ? ", local" : $", {total - uploaded} new"; else sfx = string.Empty;
			label = dumps + sfx;
			// The same cases give ", 2 newly saved", ", stored locally" or ", uploaded" for the
			// tooltip.
			if( anyPending ) sfx = ( uploaded == 0 ) ? ", stored locally" : $", {total - uploaded} newly saved"; else sfx = ", uploaded";
			tooltip = dumps + sfx;
		}
	}

	bool m_hideUploaded;	// value of the preference

	const string registryKey = @"SOFTWARE\Valletra Softver\Speech2Text";
	const string registryValue = "crashDumpsHideUploaded";

	public Visibility visibility { get; private set; }
	public Visibility visibilityFull { get; private set; }
	public string caption { get; private set; } = string.Empty;
	public string tooltip { get; private set; } = string.Empty;
	public bool hideWhenUploaded { get => m_hideUploaded; set => setHideUploaded(value); }
	long bestBefore;
	public static CrashDumpVM instance() {
		var s = s_instance;
		if( s.bestBefore<now() )
			s.refresh();
		return s_instance;
	}

	CrashDumpVM() {
		refresh();
	}

	void setHideUploaded(bool value) {
		m_hideUploaded = value;
		using var key = Registry.CurrentUser.CreateSubKey(registryKey, true);
		RegistryExt.setBool(key, registryValue, value);

		// Uses anyNewDumps from the last refresh, so new dumps keep the item visible even while
		// uploaded ones are hidden. visibilityFull is left as it is.
		var vis = anyNewDumps || !value ? Visibility.Visible : Visibility.Collapsed;
		if( visibility != vis ) {
			visibility = vis;
			NotifyOfPropertyChange(nameof(visibility));
		}
	}

	static bool loadHideUploaded() {
		var value = Registry.GetValue(@"HKEY_CURRENT_USER\" + registryKey, registryValue, null);
		// Only a nonzero DWORD reads as true; a missing value or a value of another type reads as
		// false.
		return value is int i and not 0;
	}

	const int expiration = 0x04_0000;   // 262144 milliseconds, about 4 minutes 22 seconds

	static long now() => Net4Compat.tickCount64;

	public bool anyDumps { get; private set; }
	public bool anyNewDumps { get; private set; }
	void refresh() {
		m_hideUploaded = loadHideUploaded();
		var stats = findCrashDumps();
		// Sets the deadline after which instance() refreshes again.
		bestBefore = now() + expiration;

		// Also reached when the folder is missing, because findCrashDumps then returns all zeros.
		if( stats.total<=0 ) {
			anyDumps = false;
			anyNewDumps = false;
			caption = string.Empty;
			tooltip = string.Empty;
			visibility = Visibility.Collapsed;
			visibilityFull = Visibility.Collapsed;
		} else {
			anyDumps = true;
			anyNewDumps = stats.anyPending;
			caption = stats.label;
			tooltip = stats.tooltip;
			// Show the item only if there are new crash dumps, or if already uploaded dumps aren't hidden
			bool show = stats.anyPending || !m_hideUploaded;
			visibility = show ? Visibility.Visible : Visibility.Collapsed;
			visibilityFull = Visibility.Visible;
		}
		Refresh();
	}

	/// <summary>
	/// Must stay above s_instance, because static initializers run in textual order and the
	/// constructor's refresh reads this path.
	/// </summary>
	static readonly string dumpFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Speech to Text", "Minidump");
	static readonly CrashDumpVM s_instance = new CrashDumpVM();

	static DumpStats findCrashDumps() {
		if( !Directory.Exists(dumpFolder) )
			return default;

		int total = 0;
		int uploaded = 0;
		foreach( var fn in Directory.EnumerateFiles(dumpFolder, "*.zip") ) {
			try {
				using var file = File.OpenRead(fn);
				// A corrupt or locked archive is left out, as the uploader leaves it out.
				using var zip = new ZipArchive(file, ZipArchiveMode.Read);
				++total;
				if( zip.GetEntry("uploaded.bin") is not null )
					++uploaded;
			} catch( Exception ) {
				/* bad or locked archive file */
			}
		}
		return new DumpStats(total, uploaded);
	}

	public static void openFolder() {
		var psi = new ProcessStartInfo();
		psi.FileName = dumpFolder;
		psi.Verb = "explore";
		psi.UseShellExecute = true;
		// The shell "explore" verb opens the folder in a file browser window.
		using var p = Process.Start(psi);
	}

	public static void launchUploader(DependencyObject view) {
		try {
			var assemblyFolder =  Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// The uploader is looked for next to the executing assembly. A missing file or a
			// failed start is reported on the given view instead of being thrown.
			var fn =  Path.Combine(assemblyFolder, "CrashUploader.exe");
			if( !File.Exists(fn) )
				throw new FileNotFoundException($"CrashUploader.exe was not found.\nExpected there: {assemblyFolder}");
			var psi = new ProcessStartInfo(fn);
			psi.UseShellExecute = false;
			using var p = Process.Start(psi);
		} catch( Exception x ) {
			ViewUtils.reportFail(view, x, "Operation failed", "Unable to launch the uploader tool.");
		}
	}
}
}
