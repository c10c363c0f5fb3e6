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
	/// A second start broadcasts WM_RESTORE_UPLOADER: restore and activate this window.
	/// </summary>
	private nint hookFunc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
	{
		if(msg != (int)Messages.WM_RESTORE_UPLOADER)
			return 0;
		if(WindowState == WindowState.Minimized)
			WindowState = WindowState.Normal;
		Activate();
		handled = true;
		return 0;
	}

	private async void window_Loaded(object sender, RoutedEventArgs e)
	{
		try
		{
			await vm.refresh();
		}
		catch(Exception ex)
		{
			this.showError(ex, "Unable to list the crash dumps.");
		}
	}

	private void upload_Click(object sender, RoutedEventArgs e)
	{
		vm.uploadAll().forget();
	}
}
