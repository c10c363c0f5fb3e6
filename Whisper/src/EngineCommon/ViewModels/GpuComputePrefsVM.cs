/*
 * Drives the GPU compute preferences page. It lists adapters, backends and adapter types, owns a
 * child view model for each option, and loads and saves them through WhisperPrefs, optionally
 * under a registry key the caller supplies. Picking an adapter or backend runs updateBackend,
 * which queries that pair's capabilities and pushes them to the children, or disables them all if
 * the query throws. prefsReset supplies the default configuration for the selected adapter and is
 * told of changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace EngineCommon.ViewModels {
using Cgml;
using Options;

public sealed class GpuComputePrefsVM: PropertyChangedBase, iGpuPrefsView {
	readonly Microsoft.Win32.RegistryKey? customKey;
	const string valAdvancedExpander = "expandAdvancedGpuPrefs";

	public GpuComputePrefsVM(Microsoft.Win32.RegistryKey? key = null, string? selectedModel=null) {
		customKey = key;
		gpuInfo = new GpuInfoVM();
		adapterItems = GraphicAdapterItem.list();
		m_selectedAdapter = adapterItems[0];
		// Created before the child view models that take it, and bound to the first adapter until
		// saved preferences pick another.
		prefsReset = new PrefsResetVM(this, selectedModel, m_selectedAdapter);
		nvAftermath = new NvAftermathVM();
		minidumpPref = new DisableCrashDumpsVM();
		nvAftermath.setAdapter(m_selectedAdapter);

		shaderModel = new ShaderModelVM(prefsReset);

		m_backendItems = EnumItem<Cgml.GpuBackend>.reflect();
		amdBitcast = new AmdBitcastVM(prefsReset);
		shaderModel.selectionChanged += shaderModelChanged;
		queueDepth = new QueueDepthVM(prefsReset);
		perfMode = new PerfModeVM();
		shaderFlags = new ShaderFlagsVM(prefsReset);
		debugLog = new DebugLogVM();
		m_adapterTypeItems = EnumItem<Options.GraphicsAdapterType>.reflect();
		adapterType = m_adapterTypeItems[0];
		// A backend must be selected before updateBackend runs in either branch below.
		m_backend = m_backendItems[0];
		ModelOptions opt = default;
		if( WhisperPrefs.loadComputePrefs(ref opt, key) ) {
			applyLoaded(opt);
		} else {
			updateBackend();
			resetValues(prefsReset.getDefault());
		}
		prefsReset.updateCurrent();
		m_showAdvanced = RegistryExt.getBool(WhisperRegistry.key, valAdvancedExpander);
	}

	void applyLoaded(ModelOptions options) {
		var ga = selectAdapter(options.graphicAdapter);
		if( ga!=null ) {
			m_selectedAdapter = ga;
			prefsReset.setAdapter(ga);
			nvAftermath.setAdapter(ga);
		}
		var at = m_adapterTypeItems.FirstOrDefault(i => i.value==options.adapterType);
		if( at!=null )
			adapterType = at;
		// Defaults come from prefsReset, which was switched to the loaded adapter above, so they
		// match that adapter.
		if( !options.configValid )
			options.config = prefsReset.getDefault();
		resetValues(options.config);
		// After resetValues, which returns the performance mode to Balanced.
		perfMode.reset(options.performanceMode);
	}

	GraphicAdapterItem? selectAdapter(string? pref) {
		if( string.IsNullOrWhiteSpace(pref) )
			return null;
		var span = pref.AsSpan().Trim();
		// A single digit is an adapter index, as list() writes for repeated names, so "1" selects
		// adapterItems[1]. Anything else, or an index past the end, is matched against display
		// names.
		if( span.Length==1 ) {
			// numeric
			int number = span[0]-'0';
			if( number>=0 && number<adapterItems.Length )
				return adapterItems[number];
		}
		return adapterItems.FirstOrDefault(i => i.displayName==pref);
	}

	void shaderModelChanged(ShaderModel sm) {
		// Until a capabilities query succeeds, backendCaps is null and bitcast stays disabled.
		// Bitcast also needs a packed shader model of at least 0x62.
		bool amd = backendCaps?.amdBitcast==true;
		bool can16 = sm.packed>=0x62;
		amdBitcast.setEnabled(amd & can16);
		shaderFlags.setShaderModel(sm);
	}

	public GraphicAdapterItem[] adapterItems { get; }
	GraphicAdapterItem m_selectedAdapter;
	public GraphicAdapterItem selectedAdapter { get => m_selectedAdapter; set {
		m_selectedAdapter = value;
		// Queries the new adapter's capabilities before the defaults and the aftermath option
		// follow it.
		updateBackend();
		prefsReset.setAdapter(value);
		nvAftermath.setAdapter(value);
	} }

	readonly EnumItem<GpuBackend>[] m_backendItems;
	public PrefsItem[] backendItems => m_backendItems;
	EnumItem<GpuBackend> m_backend;
	public PrefsItem selectedBackend { get => m_backend; set {
		var old = m_backend.value;
		m_backend = (EnumItem<GpuBackend>)value;
		var current = m_backend.value;
		// Capabilities are requeried only when the backend actually changes.
		if( old!=current )
			updateBackend();
		prefsReset.updateCurrent();
	} }
	public GpuInfoVM gpuInfo { get; }
	BackendCapsInfo? backendCaps;
	public QueueDepthVM queueDepth { get; }
	public ShaderFlagsVM shaderFlags { get; }
	public ShaderModelVM shaderModel { get; }

	readonly EnumItem<Options.GraphicsAdapterType>[] m_adapterTypeItems;
	public PrefsItem[] adapterTypeItems => m_adapterTypeItems;
	public PrefsItem adapterType { get; set; }
	public PerfModeVM perfMode { get; }
	public PrefsResetVM prefsReset { get; }
	bool m_showAdvanced;
	public bool showAdvanced {
		get => m_showAdvanced;
		set {
			m_showAdvanced = value;
			NotifyOfPropertyChange(nameof(expanderTitle));
			// The expander state is saved as soon as it changes, not with savePreferences.
			RegistryExt.setBool(WhisperRegistry.key, valAdvancedExpander, value);
		}
	}
	public string expanderTitle => m_showAdvanced ? "Collapse advanced options" : "Expand advanced options";
	public AmdBitcastVM amdBitcast { get; }

	public DebugLogVM debugLog { get; }
	public NvAftermathVM nvAftermath { get; }
	public DisableCrashDumpsVM minidumpPref { get; }

	void updateBackend() {
		var capsKey = new BackendCapsKey(m_selectedAdapter.id, m_backend.value);
		// Any exception from the query or from a child setter lands in the catch, which disables
		// every dependent option and shows the error on gpuInfo.
		try {
			var bci = BackendCapsInfo.query(capsKey);
			shaderModel.updateAvailable(bci.shaderModels);
			backendCaps = bci;
			amdBitcast.setEnabled(bci.amdBitcast && shaderModel.bitcastSupported());
			queueDepth.setBackend(m_backend.value);
			perfMode.setBackend(m_backend.value);
			gpuInfo.setGood(bci.deviceInfo);
			shaderFlags.setBackend(m_backend.value);
		} catch( Exception x ) {
			shaderModel.updateAvailable(default);
			amdBitcast.setEnabled(false);
			queueDepth.setDisabled();
			perfMode.setDisabled();
			shaderFlags.setDisabled();
			gpuInfo.setFail(x);
		}
	}

	internal bool savePreferences() {
		// Child options write their own registry values first, whether or not the compute settings
		// match the defaults.
		debugLog.save();
		nvAftermath.save();
		minidumpPref.save();

		var at = ((EnumItem<GraphicsAdapterType>)adapterType).value;
		var v = currentValues();
		// A configuration equal to the adapter's defaults stores only the adapter, performance
		// mode and adapter type.
		if( prefsReset.isDefault(v) ) {
			WhisperPrefs.setDefaultPrefs(m_selectedAdapter.pref, perfMode.desiredValue, at, customKey);
			return true;
		}
		var mo = new ModelOptions {
				graphicAdapter = m_selectedAdapter.pref,
				performanceMode = perfMode.desiredValue,
				adapterType = at,
				config = v,
			};
		WhisperPrefs.saveComputePrefs(in mo, customKey);
		return true;
	}

	internal void reset() {
		m_selectedAdapter = adapterItems[0];
		m_backend = m_backendItems[0];
		updateBackend();
		adapterType = m_adapterTypeItems[0];
		queueDepth.reset(64);
		perfMode.reset(PerformanceMode.Balanced);
		shaderModel.reset(default);
		amdBitcast.reset(Options.AmdFp16Bitcast.Auto);
		// The defaults and the aftermath option follow the first adapter too.
		prefsReset.setAdapter(m_selectedAdapter);
		nvAftermath.setAdapter(m_selectedAdapter);
		Refresh();
	}

	BackendConfig currentValues() {
		var backend = m_backend.value;
		var sm = shaderModel.desiredValue;
		byte queue = saturatedByte(queueDepth.desired);
		var bci = Options.AmdFp16Bitcast.Auto;
		// Disabled options save neutral values: Auto for bitcast and zero for flags.
		if( amdBitcast.enabled )
			bci = amdBitcast.desiredValue;
		ushort flags = 0;
		if( shaderFlags.enabled )
			flags = shaderFlags.flags;
		// The bitcast cast between the two enum types keeps the numeric value, so both enums must
		// use the same numbering.
		return new BackendConfig(backend, sm, queue, (Benchmark.AmdFp16Bitcast)bci, flags);

		static byte saturatedByte(int i) {
			// Clamps the queue depth into a byte, so 300 is saved as 255 and -1 as 0.
			if( i<0 )
				return 0;
			if( i>255 )
				return 255;
			return (byte)i;
		}
	}

	BackendConfig iGpuPrefsView.currentValues() => currentValues();

	void resetValues(BackendConfig config) {
		var item = m_backendItems.FirstOrDefault(i => i.value==config.backend);
		// A backend that is not in the list leaves every value unchanged.
		if( item==null )
			return;

		m_backend = item;
		updateBackend();
		queueDepth.reset(config.queue);
		perfMode.reset(PerformanceMode.Balanced);
		shaderModel.reset(config.shaderModel);
		amdBitcast.reset((Options.AmdFp16Bitcast)config.bitcasts);
		shaderFlags.reset(config.flags);
		shaderFlags.setShaderModel(config.shaderModel);
		Refresh();
	}

	void iGpuPrefsView.resetValues(in BackendConfig config) => resetValues(config);
}

public sealed class GraphicAdapterItem {
	public readonly string pref;
	internal readonly string displayName;
	public readonly Guid id;
	public readonly EngineCommon.GpuInfo.GpuInformation info;

	internal GraphicAdapterItem(string pref, string displayName, in AdapterDesc item) {
		this.pref = pref;
		this.displayName = displayName;
		id = item.id;
		info = item.info;
	}

	public override string ToString() => displayName;
	internal GpuSetup.ModelConfigAdapter config => new GpuSetup.ModelConfigAdapter(in id, in info);

	public static GraphicAdapterItem[] list() {
		var available = EngineFactory.listGraphicAdapters();
		var array = new GraphicAdapterItem[available.Length];

		// Counts how often each adapter name has been seen.
		var dic = new Dictionary<string, int>(available.Length);
		for( int i = 0; i<available.Length; ++i ) {
			string name = available[i].ToString();
			if( Net4Compat.TryAdd(dic, name, 1) ) {
				array[i] = new GraphicAdapterItem(name, name, in available[i]);
			} else {
				// Repeated names get a numbered display name and the adapter index as their
				// preference. Three adapters named A give the prefs "A", "1" and "2" and the names
				// "A", "A #2" and "A #3".
				int len = checked( dic[name]+1 );
				dic[name] = len;
				name = $"{name} #{len}";
				string pref = i.ToString();	// the adapter index
				array[i] = new GraphicAdapterItem(pref, name, in available[i]);
			}
		}
		return array;
	}
}
}
