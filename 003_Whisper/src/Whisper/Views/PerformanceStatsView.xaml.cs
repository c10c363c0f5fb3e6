using System.Windows;
using System.Windows.Controls;

namespace Whisper.Views;

public partial class PerformanceStatsView : UserControl
{
    /// <summary>
    /// Empty panel; InitializeComponent only loads the XAML grid.
    /// </summary>
    public PerformanceStatsView()
    {
        InitializeComponent();
    }
}
