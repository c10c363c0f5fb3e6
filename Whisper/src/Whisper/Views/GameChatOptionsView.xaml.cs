/*
 * Code-behind of the game chat options view; its button resets the live token filters of the bound
 * view model.
 */
using System.Windows;
using System.Windows.Controls;

using Whisper.ViewModels;

namespace Whisper.Views;

public partial class GameChatOptionsView : UserControl {
    public GameChatOptionsView() {
        InitializeComponent();
    }
    void resetTokenFilters_click(object sender, RoutedEventArgs e) {
        var vm = (sender as FrameworkElement)?.DataContext as GameChatOptionsVM;
        vm?.liveFilters?.reset();
    }
}
