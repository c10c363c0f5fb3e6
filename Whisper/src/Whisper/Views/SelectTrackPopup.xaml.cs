/*
 * A modal dialog that lets the user pick one audio track from a list and returns its index, or -1
 * on cancel. selectTrack can be called from any thread: it marshals the call to the owner window's
 * dispatcher, so the popup is built and shown on the owner's UI thread. When the combo box loads,
 * its minimum width is set from its widest item name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using EngineCommon.Audio;
using EngineCommon.Views;
using System.Windows.Threading;

namespace Whisper.Views
{
  /// <summary>
  /// Interaction logic for SelectTrackPopup.xaml
  /// </summary>
  public partial class SelectTrackPopup : Window
  {
    public SelectTrackPopup()
    {
      InitializeComponent();
    }

    private SelectTrackPopup(iAudioTrack[] tracks) 
      : this()
    {
      cbAudioTracks.ItemsSource = tracks;
      // Preselecting the first track means OK returns 0 unless the user picks another.
      cbAudioTracks.SelectedIndex = 0;
    }

    private void ok_Click(object sender, RoutedEventArgs e)
    {
      selection = cbAudioTracks.SelectedIndex;
      DialogResult = true;
    }

    private void cancel_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
    }

    /// <summary>
    /// selection stays -1 until OK is clicked, and it is read only after ShowDialog returns true.
    /// </summary>
    private int selection = -1;

    internal static int selectTrack(iAudioTrack[] tracks, Window owner)
    {
      Dispatcher disp = owner.Dispatcher;
      if (!disp.CheckAccess())
      {
        Func<int> f = delegate() {
          return dispatched_selectTrack(tracks, owner);
        };
        return disp.Invoke(f);
      }
      return dispatched_selectTrack(tracks, owner);
    }

    internal static int dispatched_selectTrack(iAudioTrack[] tracks, Window owner)
    {
      SelectTrackPopup popup = new SelectTrackPopup(tracks)
      {
        Owner = owner
      };

      // Cancel or closing the window yields false or null, and both map to -1; only OK returns the
      // stored selection.
      if (!popup.ShowDialog().GetValueOrDefault())
        return -1;
      return popup.selection;
    }

    private void cbAudioTracks_Loaded(object sender, RoutedEventArgs e)
    {
      ComboBox cb = cbAudioTracks;
      double width = ViewUtils.maximumItemWidth(cb, names(cb.ItemsSource));
      cb.MinWidth = width + 32; // +32 is just padding
    }

    /// <summary>
    /// Item text comes from ToString, which is what the combo box shows for these items.
    /// </summary>
    internal static IEnumerable<string> names(System.Collections.IEnumerable source)
    {
      foreach (var item in source)
        yield return item.ToString();
    }
  }
}
