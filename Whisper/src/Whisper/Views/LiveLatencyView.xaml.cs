using System.Windows.Controls;

namespace Whisper.Views;

public partial class LiveLatencyView : UserControl
{
    /// <summary>
    /// Shows the capture latency of a live capture view model set as DataContext.
    /// </summary>
    public LiveLatencyView()
    {
        InitializeComponent();
    }
}
