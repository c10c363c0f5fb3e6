/*
 * Drives the model menu. ModelPickerVM lists the model files beside the chosen one, and the load
 * action reads the saved options, loads a Whisper or Voxtral engine on a worker thread and hands
 * it to whoever awaits task. The task completion source completes at most once, either with the
 * first engine loaded or with cancellation, and the registry remembers the path only after a
 * successful load. VoxtralEngineOptionsVM follows the picker's selection through the
 * selectionChanged event.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using EngineCommon.Views;
using Microsoft.Win32;
using Voxtral.ViewModels;

namespace EngineCommon.ViewModels {
/// <summary>
/// The model menu: picks a model file and loads it with the saved GPU preferences. The last model
/// loaded is remembered in the registry key.
/// </summary>
public sealed class ModelConfigVM: PropertyChangedBase, IDisposable {
	const string valLastModel = "lastModel";
	readonly Window owner;
	readonly RegistryKey key;
	readonly string? lastModel;
	readonly TaskCompletionSource<TranscribeEngine> tcs = new TaskCompletionSource<TranscribeEngine>();
	readonly IDisposable taskReg;

	public ModelConfigVM(Window owner, RegistryKey key, bool forEngine) {
		this.owner = owner;
		this.key = key;
		lastModel = key.getString(valLastModel);
		modelPicker = new ModelPickerVM();
		// listFolder runs before voxtralOptions subscribes to selectionChanged, so the initial
		// selection reaches it through its constructor argument instead.
		if( hasLastModel )
			modelPicker.listFolder(lastModel!);
		voxtralOptions = new VoxtralEngineOptionsVM(key, modelPicker.selectedItem);
		modelPicker.selectionChanged += voxtralOptions.updateVisibility;
		taskReg = PendingTask.register(tcs);
	}

	public ModelPickerVM modelPicker { get; }
	public VoxtralEngineOptionsVM voxtralOptions { get; }
	/// <summary>
	/// False while a model is loading.
	/// </summary>
	public bool idle { get; private set; } = true;

	/// <summary>
	/// File.Exists returns false for a null path, so this is false when nothing was saved.
	/// </summary>
	public bool hasLastModel => File.Exists(lastModel);
	public string lastModelName => Path.GetFileName(lastModel) ?? string.Empty;
	/// <summary>
	/// Completes with the engine loaded from the menu, or is cancelled.
	/// </summary>
	public Task<TranscribeEngine> task => tcs.Task;

	/// <summary>
	/// Callers must check hasLastModel first, because the path is taken as non-null here.
	/// </summary>
	public Task<TranscribeEngine> loadLastModel() => load(lastModel!);

	Task<TranscribeEngine> load(string path) {
		ModelOptions options = WhisperPrefs.loadOptions(key);
		DebugLogVM.apply(ref options);
		options.path = path;
		// Voxtral options are built from the shared options and saved before loading, so they are
		// kept even when the load then fails.
		if( EngineFactory.getModelType(path)==eModelType.Voxtral ) {
			var vo = voxtralOptions.createOptions(in options);
			WhisperPrefs.saveVoxtralEnginePrefs(key, vo.voxtral);
			return Task.Run(() => new TranscribeEngine(EngineFactory.loadVoxtral(in vo)));
		}
		return Task.Run(() => new TranscribeEngine(EngineFactory.loadWhisper(in options)));
	}

	public async void actLoadModel() {
		// With nothing selected, the file dialog opens; if it is cancelled, the method returns
		// below without loading.
		if( modelPicker.selectedItem==null )
			modelPicker.browse(owner);
		var item = modelPicker.selectedItem;
		// The idle check stops a second load from starting while one is running.
		if( item==null || !idle )
			return;
		setIdle(false);
		try {
			var engine = await load(item.path);
			// Saved only after the load succeeded, so a model that fails to load never becomes the
			// last model.
			key.setString(valLastModel, item.path);
			// The menu was cancelled while the model loaded.
			if( !tcs.TrySetResult(engine) )
				engine.Dispose();
		} catch( Exception ex ) {
			ViewUtils.reportFail(owner, ex, "Unable to load the model");
		} finally {
			setIdle(true);
		}
	}

	void setIdle(bool value) {
		idle = value;
		NotifyOfPropertyChange(nameof(idle));
	}

	public void actBrowse() => modelPicker.browse(owner);

	public void actGpuPrefs() {
		var popup = new GpuComputePrefsPopup();
		popup.Owner = owner;
		popup.DataContext = new GpuComputePrefsVM(key, modelPicker.selectedItem?.path);
		popup.ShowDialog();
	}

	public void actCancel() {
		tcs.TrySetCanceled();
	}

	/// <summary>
	/// Any failure of the query or of opening the page is reported in a message box rather than
	/// thrown, since this async void method has no caller to observe it.
	/// </summary>
	public async void checkForUpdates() {
		try {
			var latest = await LatestVersion.queryLatest(CancellationToken.None);
			var current = Assembly.GetExecutingAssembly().GetName().Version;
			if( latest.version<=current ) {
				MessageBox.Show(owner, $"This is the latest version, {current}.", "Check for updates", MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}
			string message = $"Version {latest.versionString} of {latest.date} is available, {latest.size} MB.\nOpen the download page?";
			if( MessageBox.Show(owner, message, "Check for updates", MessageBoxButton.YesNo, MessageBoxImage.Question)!=MessageBoxResult.Yes )
				return;
			var psi = new ProcessStartInfo(latest.downloadPage());
			psi.UseShellExecute = true;
			using var p = Process.Start(psi);
		} catch( Exception ex ) {
			ViewUtils.reportFail(owner, ex, "Unable to check for updates");
		}
	}

	public void Dispose() {
		taskReg.Dispose();
	}
}

/// <summary>
/// The model files in the folder of the chosen model, with the same extension.
/// </summary>
public sealed class ModelPickerVM: PropertyChangedBase {
	public DownloaderVM downloader { get; } = new DownloaderVM();
	public LocalModelItem[] items { get; private set; } = Array.Empty<LocalModelItem>();

	LocalModelItem? m_selected;
	public LocalModelItem? selectedItem {
		get => m_selected;
		set {
			m_selected = value;
			selectionChanged?.Invoke(value);
		}
	}
	internal event Action<LocalModelItem?>? selectionChanged;

	/// <summary>
	/// Lists the files with the same extension in the folder of path, sorted case-insensitively,
	/// and selects the entry matching path, or none if it is absent. Listeners always get the new
	/// selection, even when it is unchanged.
	/// </summary>
	internal void listFolder(string path) {
		var files = Directory.EnumerateFiles(Path.GetDirectoryName(path)!, "*" + Path.GetExtension(path));
		items = files.Order(StringComparer.OrdinalIgnoreCase).Select(f => new LocalModelItem(f)).ToArray();
		NotifyOfPropertyChange(nameof(items));
		m_selected = items.FirstOrDefault(i => string.Equals(i.path, path, StringComparison.OrdinalIgnoreCase));
		NotifyOfPropertyChange(nameof(selectedItem));
		selectionChanged?.Invoke(m_selected);
	}

	internal void browse(Window owner) {
		var dlg = new OpenFileDialog();
		dlg.Title = "Select a model file";
		if( m_selected!=null )
			dlg.InitialDirectory = Path.GetDirectoryName(m_selected.path);
		// A cancelled dialog leaves the list and the selection unchanged.
		if( dlg.ShowDialog(owner)==true )
			listFolder(dlg.FileName);
	}
}
}
