/*
 * Code-behind for a progress display that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace TranscribeFile.Views;

public partial class ProgressView: UserControl
{
public ProgressView()
    {
    InitializeComponent();
    }
}
