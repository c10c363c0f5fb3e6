using System.Windows.Controls;

namespace Whisper.Views;

public partial class LivePerformanceSummary : UserControl
{
    /// <summary>
    /// Shows inference time, latency and GPU load of a live capture view model set as DataContext.
    /// </summary>
    public LivePerformanceSummary()
    {
        InitializeComponent();
    }
}
