/*
 * Code-behind for a XAML user control; InitializeComponent loads its markup-defined content.
 */
using System.Windows.Controls;

namespace CrashUploader.Views;

public partial class ProgressView: UserControl
{
	public ProgressView()
	{
		InitializeComponent();
	}
}
