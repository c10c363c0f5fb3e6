using System.Windows.Controls;

namespace Whisper.Views;

public partial class LiveGpuUsageView : UserControl
{
    /// <summary>
    /// Empty panel; InitializeComponent only loads the XAML grid.
    /// </summary>
    public LiveGpuUsageView()
    {
        InitializeComponent();
    }
}
