using System;
using System.Windows.Threading;
using EngineCommon.Stats;

namespace EngineCommon.ViewModels {
/// <summary>
/// Memory use of a loaded engine; the engine reports changes from its own threads, and the text is
/// updated on the dispatcher.
/// </summary>
public sealed class PerformanceStatsVM: PropertyChangedBase, iPerformanceStatsListener, IDisposable {
	readonly Dispatcher dispatcher;
	iPerformanceStats? stats;

	public PerformanceStatsVM(Dispatcher dispatcher) {
		this.dispatcher = dispatcher;
	}

	public string memoryUsage { get; private set; } = string.Empty;

	public void subscribe(TranscribeEngine engine) {
		stats = engine.getPerformanceStats();
		setText(stats.getMemoryStats().ToString());
		stats.setListener(this);
	}

	void iPerformanceStatsListener.statsUpdated(in MemoryStats ms) {
		string text = ms.ToString();
		dispatcher.InvokeAsync(() => setText(text));
	}

	void setText(string text) {
		memoryUsage = text;
		NotifyOfPropertyChange(nameof(memoryUsage));
	}

	public void Dispose() {
		if( stats==null )
			return;
		stats.setListener(null!);
		stats.Dispose();
		stats = null;
	}
}
}
