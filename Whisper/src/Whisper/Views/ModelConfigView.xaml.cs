/*
 * Code-behind for the model configuration panel: most click handlers forward to the ModelConfigVM
 * set as DataContext, and the crash-dump items use CrashDumpVM. The handlers for GPU preferences
 * and opening the crash folder catch exceptions and report them through ViewUtils.reportFail; the
 * others let them propagate.
 */
using EngineCommon.ViewModels;
using EngineCommon.Views;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Whisper.Views;

public partial class ModelConfigView : UserControl
{
    /// <summary>
    /// The cast throws if DataContext is of another type, and a null DataContext makes the handlers
    /// throw.
    /// </summary>
    ModelConfigVM viewModel => (ModelConfigVM)DataContext;

    public ModelConfigView()
    {
        InitializeComponent();
        try
        {
            crashDumps.DataContext = CrashDumpVM.instance();
        }
        catch (Exception)
        {
            // A corrupt or locked dump zip: the model menu still opens, without the crash-dump item
            crashDumps.Visibility = Visibility.Collapsed;
        }
    }

    void loadModel_click(object sender, RoutedEventArgs e)
    {
        viewModel.actLoadModel();
    }

    private void download_Click(object sender, RoutedEventArgs e)
    {
        var button = sender as Button;
        // A keyboard activation leaves the pointer off the button, and a sender that is not a
        // Button gives false too; either way launch receives true.
        var isMouse = button?.IsMouseOver ?? false;
        viewModel.modelPicker.downloader.launch(!isMouse);
    }

    private void gpuPrefs_click(object sender, RoutedEventArgs e)
    {
        try
        {
            viewModel.actGpuPrefs();
        }
        catch (Exception ex)
        {
            ViewUtils.reportFail(this, ex, "Unable to setup advanced preferences");
        }
    }

    private void cancel_click(object sender, RoutedEventArgs e)
    {
        viewModel.actCancel();
    }

    void update_click(object sender, RoutedEventArgs e)
    {
        viewModel.checkForUpdates();
    }

    void browse_click(object sender, RoutedEventArgs e)
    {
        viewModel.actBrowse();
    }

    void crashUpload_click(object sender, RoutedEventArgs e)
    {
        CrashDumpVM.launchUploader(this);
    }

    void crashFolder_click(object sender, RoutedEventArgs e)
    {
        try
        {
            CrashDumpVM.openFolder();
        }
        catch (Exception ex)
        {
            ViewUtils.reportFail(this, ex, "Operation failed");
        }
    }
}
