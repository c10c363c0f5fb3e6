/*
 * Code-behind for the view MainWindow swaps in while a postponed close finishes.
 */
using System.Windows.Controls;

namespace TranscribeFile.Views;

public partial class CancellationView: UserControl
{
public CancellationView()
    {
    InitializeComponent();
    }
}
