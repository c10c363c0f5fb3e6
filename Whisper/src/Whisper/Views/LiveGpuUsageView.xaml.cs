using System.Windows.Controls;

namespace Whisper.Views;

public partial class LiveGpuUsageView : UserControl
{
    /// <summary>
    /// Shows the GPU load of a live capture view model set as DataContext.
    /// </summary>
    public LiveGpuUsageView()
    {
        InitializeComponent();
    }
}
