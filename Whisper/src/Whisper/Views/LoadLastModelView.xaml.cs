/*
 * Code-behind for a control whose setMessage replaces its tbTitle text.
 */
using System.Windows.Controls;

namespace Whisper.Views;

public partial class LoadLastModelView : UserControl
{
    public LoadLastModelView()
    {
        InitializeComponent();
    }

    public void setMessage(string text)
    {
        tbTitle.Text = text;
    }
}
