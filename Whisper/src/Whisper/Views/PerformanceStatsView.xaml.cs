using System.Windows;
using System.Windows.Controls;

namespace Whisper.Views;

public partial class PerformanceStatsView : UserControl
{
    /// <summary>
    /// Shows the memory use of a PerformanceStatsVM set as DataContext.
    /// </summary>
    public PerformanceStatsView()
    {
        InitializeComponent();
    }
}
