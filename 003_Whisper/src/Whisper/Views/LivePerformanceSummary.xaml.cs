using System.Windows.Controls;

namespace Whisper.Views;

public partial class LivePerformanceSummary : UserControl
{
    /// <summary>
    /// Empty panel; InitializeComponent only loads the XAML grid.
    /// </summary>
    public LivePerformanceSummary()
    {
        InitializeComponent();
    }
}
