using System.Windows.Controls;

namespace Whisper.Views;

public partial class LiveLatencyView : UserControl
{
    /// <summary>
    /// Empty panel; InitializeComponent only loads the XAML grid.
    /// </summary>
    public LiveLatencyView()
    {
        InitializeComponent();
    }
}
