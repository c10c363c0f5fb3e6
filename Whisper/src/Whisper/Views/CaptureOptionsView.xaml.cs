/*
 * Hosts the capture options control and lets its reset button clear the bound view model's live
 * token filters.
 */
using System.Windows;
using System.Windows.Controls;

using Whisper.ViewModels;

namespace Whisper.Views;

public partial class CaptureOptionsView : UserControl {
    public CaptureOptionsView() {
        InitializeComponent();
    }
    void resetTokenFilters_click(object sender, RoutedEventArgs e) {
        // The view model comes from the clicked element's DataContext, so a missing or different
        // type leaves filters untouched.
        var vm = (sender as FrameworkElement)?.DataContext as CaptureOptionsVM;
        vm?.liveFilters?.reset();
    }
}
