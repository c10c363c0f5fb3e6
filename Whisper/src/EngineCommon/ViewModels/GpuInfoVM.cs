/*
 * Shows whether the capabilities query for the current adapter and backend worked. Both indicators
 * start hidden, and each set call makes exactly one of them visible with a matching tooltip.
 */
using System;
using System.Windows;

namespace EngineCommon.ViewModels {
public sealed class GpuInfoVM: PropertyChangedBase {
	internal GpuInfoVM() {
		visSuccess = Visibility.Hidden;
		visFail = Visibility.Hidden;
		tooltip = string.Empty;
	}

	public Visibility visSuccess { get; private set; }
	public Visibility visFail { get; private set; }
	public string tooltip { get; private set; }

	internal void setGood(string message) {
		tooltip = message;
		visSuccess = Visibility.Visible;
		visFail = Visibility.Hidden;
		Refresh();
	}

	internal void setFail(Exception ex) {
		// The failure tooltip joins a fixed warning with the exception.
		tooltip = LineWrapper.failMessage("The backend failed to provide details for the GPU, and is unlikely to work.", ex);
		visSuccess = Visibility.Hidden;
		visFail = Visibility.Visible;
		Refresh();
	}
}
}
