/*
 * Code-behind for a file entry; its remove button calls actRemove on an InputFileVM data context,
 * and does nothing for any other context.
 */
using System.Windows;
using System.Windows.Controls;

namespace TranscribeFile.Views;

public partial class InputFileView: UserControl
{
public InputFileView()
    {
    InitializeComponent();
    }

// Button-click
private void removeFile_Click(object sender, RoutedEventArgs e)
    => (DataContext as TranscribeFile.ViewModels.InputFileVM)?.actRemove();
}
