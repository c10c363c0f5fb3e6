/*
 * Holds the NVIDIA crash dump preference: it reads the saved checkbox from the registry, shows the
 * option only after setAdapter picks an NVIDIA adapter, and writes the checkbox back when save is
 * called.
 */
using System.Diagnostics;
using System.Windows;
using Cgml;

namespace EngineCommon.ViewModels {
/// <summary>
/// GPU crash dumps preference, shown for NVIDIA adapters only; the dumps go to NvAftermathFolder.
/// </summary>
public sealed class NvAftermathVM: PropertyChangedBase {
	const string valName = "nvAftermath";

	public Visibility visibility { get; private set; } = Visibility.Collapsed;
	public bool isChecked { get; set; }
	public Visibility visFolder { get; }

	internal NvAftermathVM() {
		isChecked = RegistryExt.getBool(WhisperRegistry.key, valName);
		// Checked once at construction, so dumps written later don't make the folder visible until
		// a new instance is made.
		visFolder = NvAftermathFolder.anyDumps() ? Visibility.Visible : Visibility.Collapsed;
	}

	internal void setAdapter(GraphicAdapterItem adapter) {
		visibility = adapter.info.vendor==eGpuVendor.NVidia ? Visibility.Visible : Visibility.Collapsed;
		NotifyOfPropertyChange(nameof(visibility));
	}

	internal void save() {
		RegistryExt.setBool(WhisperRegistry.key, valName, isChecked);
	}

	internal void openFolder() {
		var psi = new ProcessStartInfo();
		psi.FileName = NvAftermathFolder.path;
		psi.Verb = "explore";
		psi.UseShellExecute = true;
		using var p = Process.Start(psi);
	}
}
}
