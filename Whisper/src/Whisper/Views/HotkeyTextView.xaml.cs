/*
 * Renders a HotkeyText data context into two text blocks. Each slice becomes a run in tbText, and
 * symbol slices use the icon font centred on the baseline. The device string goes into tbDevice,
 * which is collapsed when there is none. Rendering reruns on every data context change, and once
 * in the constructor for the context present at construction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using EngineCommon.BackEnd;
using EngineCommon.ViewModels;

namespace Whisper.Views
{
  public partial class HotkeyTextView : UserControl
  {
    private readonly FontFamily segoeAssets;

    public HotkeyTextView()
    {
      InitializeComponent();
      segoeAssets = new FontFamily("Segoe MDL2 Assets");
      this.DataContextChanged += control_DataContextChanged;
      makeText(this.DataContext);
    }

    private void control_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      makeText(e.NewValue);
    }

    private void makeText(object obj)
    {
      var inlines = tbText.Inlines;
      // Clearing both blocks first means any context that is not a HotkeyText leaves the view
      // empty.
      inlines.Clear();
      tbDevice.Text = string.Empty;

      var htx = obj as HotkeyText;
      if (htx == null)
      {
        tbDevice.Visibility = Visibility.Collapsed;
        return;
      }

      foreach(var s in htx.slices)
      {
        var run = new Run(s.text);
        if (s.isSymbol)
        {
          run.FontFamily = segoeAssets;
          run.BaselineAlignment = BaselineAlignment.Center;
        }
        inlines.Add(run);
      }

      if (htx.device != null)
      {
        tbDevice.Text = htx.device;
        tbDevice.Visibility = Visibility.Visible;
      }
      else
        tbDevice.Visibility = Visibility.Collapsed;
    }
  }
}
