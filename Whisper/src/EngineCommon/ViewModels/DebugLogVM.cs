/*
 * Manages the diagnostic file-logging choice. The constructor reads it from the user registry
 * value, save writes it back, and the static apply turns the stored value into log settings on
 * ModelOptions. A machine-wide disableFileLogger flag overrides both: it disables the control and
 * forces logging off. The folder button shows only when the Logs folder holds *.log files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

namespace EngineCommon.ViewModels {
public sealed class DebugLogVM: PropertyChangedBase {
	const string valName = "fileLogger";

	public Visibility visFolder { get; } = Visibility.Hidden;
	/// <summary>
	/// Field initializers run before the constructor body, so this path is ready when the
	/// constructor calls anyLogs.
	/// </summary>
	readonly string folder = makeLogsFolder();

	internal DebugLogVM() {
		items = EnumItem<DebugLogSetup>.reflect();
		m_selected = items[0];
		if( isAdminDisabled() ) {
			this.enabled = false;
			tooltip = "File logging has been disabled by an administrator.\r\nConsult the “Optimal Privacy Setup” section of the user guide on how to change the preference.";
		} else {
			this.enabled = true;
			tooltip = "Controls diagnostic log text files.\r\nThese logs are designed to avoid recording file paths or transcribed content,\r\nbut given the complexity of the software, this cannot be fully guaranteed.\r\nIf crash dump collection is also enabled,\r\nthe log from a crashed session may be included in that crash’s report.";
			var state = WhisperRegistry.key.getEnum<DebugLogSetup>(valName).GetValueOrDefault();
			// A missing or unknown stored value keeps the first item.
			m_selected = items.FirstOrDefault(e => e.value==state) ?? m_selected;
		}
		visFolder = anyLogs() ? Visibility.Visible : Visibility.Hidden;
	}

	static bool isAdminDisabled() {
		using var key = WhisperRegistry.localMachineKey();
		// A missing machine key yields null, which compares unequal to true.
		return key?.getBool("disableFileLogger")==true;
	}

	public EnumItem<DebugLogSetup>[] items { get; }
	EnumItem<DebugLogSetup> m_selected;
	public EnumItem<DebugLogSetup> selectedItem { get => m_selected; set => m_selected = value; }
	public bool enabled { get; }
	public string tooltip { get; }

	static string makeLogsFolder() {
		return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Speech to Text", "Logs");
	}

	bool anyLogs() {
		if( !Directory.Exists(folder) )
			return false;
		return Directory.EnumerateFiles(folder, "*.log").Any();
	}

	internal void save() {
		if( !enabled )
			return;
		var val = m_selected.value;
		var key = WhisperRegistry.key;
		// The enum's zero value is stored by deleting the entry, which reads back the same through
		// GetValueOrDefault.
		if( val==default ) {
			key.deleteValue(valName);
		} else {
			key.setDword(valName, (byte)val);
		}
	}

	internal static void apply(ref ModelOptions opt) {
		var state = isAdminDisabled()
				? DebugLogSetup.Disabled
				: WhisperRegistry.key.getEnum<DebugLogSetup>(valName).GetValueOrDefault();
		switch( state ) {
		// Leaves the options as the caller set them; values outside these cases do the same.
		case DebugLogSetup.Default:
			break;
		case DebugLogSetup.Disabled:
			opt.builtinLog = BuiltinLogDestination.None;
			opt.logLevel = LogLevel.Warning;
			break;
		case DebugLogSetup.Enabled:
			opt.builtinLog = BuiltinLogDestination.TextFile;
			opt.logLevel = LogLevel.Debug;
			break;
		case DebugLogSetup.WithProfiler:
			opt.builtinLog = BuiltinLogDestination.TextFileWithProfiler;
			opt.logLevel = LogLevel.Debug;
			break;
		}
	}

	internal void openFolder() {
		if( !Directory.Exists(folder) )
			return;
		var psi = new ProcessStartInfo();
		psi.FileName = folder;
		psi.Verb = "explore";
		psi.UseShellExecute = true;
		using var p = Process.Start(psi);
	}
}
}
