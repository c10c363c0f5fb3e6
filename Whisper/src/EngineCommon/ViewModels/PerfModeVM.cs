/*
 * Holds the chosen performance mode: reset sets it and refreshes the selection, the combo box
 * writes it through selectedItem, and the enabled flag follows backend changes.
 */
using System.Linq;
using Cgml;

namespace EngineCommon.ViewModels {
/// <summary>
/// The performance mode combo box; the mode is kept outside the backend config.
/// </summary>
public sealed class PerfModeVM: PropertyChangedBase {
	public EnumItem<PerformanceMode>[] items { get; } = EnumItem<PerformanceMode>.reflect();
	public bool enabled { get; private set; } = true;
	internal PerformanceMode desiredValue { get; private set; }

	public EnumItem<PerformanceMode>? selectedItem {
		// Null when the mode matches no item; a null value set by the view is ignored.
		get => items.FirstOrDefault(i => i.value==desiredValue);
		set {
			if( value!=null )
				desiredValue = value.value;
		}
	}

	internal PerfModeVM() { }

	internal void reset(PerformanceMode mode) {
		desiredValue = mode;
		NotifyOfPropertyChange(nameof(selectedItem));
	}

	internal void setBackend(GpuBackend backend) => setEnabled(true);

	internal void setDisabled() => setEnabled(false);

	void setEnabled(bool value) {
		// Notifies only on an actual change.
		if( enabled==value )
			return;
		enabled = value;
		NotifyOfPropertyChange(nameof(enabled));
	}
}
}
