/*
 * View model of the main window: lists crash dumps and runs one upload of all of them at a time.
 * refresh builds the new list on a worker thread in updatedList, keeping existing entries whose
 * zip still exists and adding newly found ones, then replaces crashDumps on the calling thread.
 * uploadImpl sets the uploading flag, awaits an Uploader over the list, and reports its result or
 * failure through ProgressVM.
 */
using System.Windows.Threading;
using System.Windows;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System;

namespace CrashUploader.ViewModels;

// MainWindow
public sealed class MainWindowVM: PropertyChangedBase
{
	private readonly Window window;
	private bool uploading = false;

	public ProgressVM progress { get; }
	public Visibility visListingFiles { get; private set; } = Visibility.Visible;

	private Dispatcher dispatcher => window.Dispatcher;
	public ObservableCollection<CrashDumpVM> crashDumps { get; } = new ObservableCollection<CrashDumpVM>();

	// used during refreshImpl
	private readonly List<CrashDumpVM> updatedList = new List<CrashDumpVM>();
	/// <summary>
	/// Case-insensitive, so the same path in different case counts as already listed.
	/// </summary>
	private readonly HashSet<string> updatedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

	internal MainWindowVM(Window window)
	{
		this.window = window;
		progress = new ProgressVM(window.Dispatcher);
	}

	internal async Task refresh()
	{
		// Only the list building runs off the calling thread; the bound collection is changed
		// after the await.
		await Task.Run(refreshImpl);
		crashDumps.Clear();
		foreach(var i in updatedList)
			crashDumps.Add(i);
		// Set to Collapsed after the first refresh and never shown again.
		visListingFiles = Visibility.Collapsed;
		notifyChanged(dispatcher, nameof(visListingFiles));
	}

	private IEnumerable<CrashDumpVM> loadNew()
	{
		foreach(var path in CrashLoader.findCrashDumps())
		{
			// Existing view models are kept, so their status survives a refresh.
			if(updatedPaths.Contains(path))
				continue;
			CrashDumpVM vm = null;
			// A file whose info can't be built is left out rather than ending the listing.
			try
			{
				vm = new CrashDumpVM(new CrashDumpInfo(path));
			}
			catch
			{
				/* bad archive file */
			}
			if(vm != null)
				yield return vm;
		}
	}

	private void refreshImpl()
	{
		updatedList.Clear();
		updatedPaths.Clear();
		foreach(var i in crashDumps)
		{
			// Dumps whose zip was deleted drop out of the list.
			if(!i.zipExists)
				continue;
			updatedList.Add(i);
			updatedPaths.Add(i.info.pathZip);
		}
		// AddRange enumerates loadNew here, after updatedPaths holds every kept path.
		updatedList.AddRange(loadNew());
		// Uses CrashDumpVM.CompareTo, newest first.
		updatedList.Sort();
	}

	public bool uploadEnabled => !uploading;

	internal Task uploadAll()
	{
		// Also true for an empty list, which reports nothing to do.
		if(!crashDumps.Any(e => e.status != CrashDumpStatus.Uploaded))
		{
			MessageBox.Show(window,
				"All local crash dumps have been already uploaded.",
				"Nothing to do", MessageBoxButton.OK,
				MessageBoxImage.Information);
			return Task.CompletedTask;
		}
		if(uploading)
		{
			// shouldn’t happen (user controls are disabled)
			MessageBox.Show(window,
				"Already uploading the crash dumps",
				"Already uploading", MessageBoxButton.OK,
				MessageBoxImage.Information);
			return Task.CompletedTask;
		}
		return uploadImpl();
	}

	private async Task uploadImpl()
	{
		uploading = true;
		// All properties are refreshed so bindings see uploadEnabled turn false.
		notifyChanged(dispatcher);
		try
		{
			iProgressVm progress = this.progress;
			using Uploader impl = new Uploader(progress, crashDumps);
			// The Uploader is disposed by the using only after its task has finished.
			var res = await impl.task;
			// The task's string result becomes the final status text.
			progress.setCompleted(res);
			notifyChanged(dispatcher);
		}
		catch(Exception ex)
		{
			notifyChanged(dispatcher);
			((iProgressVm)this.progress).setFailed(ex);
		}
		finally
		{
			// Cleared in every case, so an upload can be started again after a failure.
			uploading = false;
			notifyChanged(dispatcher);
		}
	}
}
