using System;
using System.Windows;
using System.Windows.Interop;
using CrashUploader.ViewModels;

namespace CrashUploader;

public partial class MainWindow: Window
{
	private readonly MainWindowVM vm;
	/// <summary>
	/// HwndSource holds its hooks by weak reference; this field keeps the delegate alive.
	/// </summary>
	private readonly HwndSourceHook hook;
	private bool refreshing;

	public MainWindow()
	{
		InitializeComponent();
		vm = new MainWindowVM(this);
		DataContext = vm;
		hook = hookFunc;
	}

	/// <summary>
	/// The handle exists from here on; its messages go through hookFunc.
	/// </summary>
	protected override void OnSourceInitialized(EventArgs e)
	{
		base.OnSourceInitialized(e);
		HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(hook);
	}

	/// <summary>
	/// A second start broadcasts WM_RESTORE_UPLOADER: restore and activate this window, and list
	/// the crash dumps saved since.
	/// </summary>
	private nint hookFunc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
	{
		if(msg != (int)Messages.WM_RESTORE_UPLOADER)
			return 0;
		if(WindowState == WindowState.Minimized)
			WindowState = WindowState.Normal;
		Activate();
		refreshList();
		handled = true;
		return 0;
	}

	private void window_Loaded(object sender, RoutedEventArgs e)
	{
		refreshList();
	}

	/// <summary>
	/// Skipped while an earlier listing runs, since refresh calls must not overlap.
	/// </summary>
	private async void refreshList()
	{
		if(refreshing)
			return;
		refreshing = true;
		try
		{
			await vm.refresh();
		}
		catch(Exception ex)
		{
			this.showError(ex, "Unable to list the crash dumps.");
		}
		finally
		{
			refreshing = false;
		}
	}

	private void upload_Click(object sender, RoutedEventArgs e)
	{
		vm.uploadAll().forget();
	}
}
