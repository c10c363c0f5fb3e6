namespace EngineCommon.ViewModels {
/// <summary>
/// The engine's default GPU configuration for the selected adapter and model, and whether the
/// current values differ from it.
/// </summary>
public sealed class PrefsResetVM: PropertyChangedBase, iPrefsReset {
	readonly iGpuPrefsView owner;
	readonly string model;
	GpuSetup.ModelConfigEntry defaultConfig;

	internal PrefsResetVM(iGpuPrefsView owner, string? selectedModel, GraphicAdapterItem adapter) {
		this.owner = owner;
		model = selectedModel ?? string.Empty;
		// Only the default here: the owner has no values yet.
		defaultConfig = EngineFactory.lookupConfig(adapter.config, model);
	}

	/// <summary>
	/// True when the current values differ from the default.
	/// </summary>
	public bool canReset { get; private set; }

	internal BackendConfig getDefault() => defaultConfig.config;

	internal bool isDefault(BackendConfig config) => config.Equals(defaultConfig.config);

	internal void setAdapter(GraphicAdapterItem adapter) {
		defaultConfig = EngineFactory.lookupConfig(adapter.config, model);
		updateCurrent();
	}

	public void updateCurrent() {
		bool differs = !isDefault(owner.currentValues());
		if( differs==canReset )
			return;
		canReset = differs;
		NotifyOfPropertyChange(nameof(canReset));
	}

	internal void reset() {
		owner.resetValues(getDefault());
		updateCurrent();
	}
}
}
