/*
 * Code-behind whose clear button asks the host of a GameChatSegmentPrefsVM DataContext to clear
 * its segments; any other or null DataContext is ignored.
 */
using System.Windows.Controls;
using Whisper.ViewModels;
using System.Windows;

namespace Whisper.Views
{
    /// <summary>
    /// Interaction logic for SegmentPrefsView.xaml
    /// </summary>
    public partial class SegmentPrefsView : UserControl
    {
        public SegmentPrefsView()
        {
            InitializeComponent();
        }

        void clear_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is not GameChatSegmentPrefsVM vm) return;
            vm.host.clearSegments();
        }
    }
}
