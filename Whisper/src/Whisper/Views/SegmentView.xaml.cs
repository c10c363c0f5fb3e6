/*
 * Renders an iTextSegmentVM's text into a text block and rebuilds it when view preferences change.
 * A static ViewPrefsDispatcher shared by all instances delivers those changes. Each view is
 * subscribed under its segment's owner only while it is loaded and has a segment, and the Loaded,
 * Unloaded and data-context handlers keep the subscription in step with both conditions.
 */
using System.Windows;
using System.Windows.Controls;
using Whisper.ViewModels;

namespace Whisper.Views
{
  public partial class SegmentView : UserControl, iSegmentViewPrefsUpdated
  {
    private iTextSegmentVM currentSegment;
    private bool loaded;

    private static readonly ViewPrefsDispatcher prefUpdates =
      new ViewPrefsDispatcher();

    public SegmentView()
    {
      InitializeComponent();
      this.DataContextChanged += control_dataContextChanged;
      dataContextChanged(this.DataContext as iTextSegmentVM);
      this.Loaded += control_Loaded;
      this.Unloaded += control_Unloaded;
    }

    private void subscribe(iTextSegmentVM segment) => prefUpdates.subscribe(segment.owner, this);
    private void unsubscribe(iTextSegmentVM segment) => prefUpdates.unsubscribe(segment.owner, this);

    private void control_Loaded(object sender, RoutedEventArgs e)
    {
      if (currentSegment != null)
        subscribe(currentSegment);
      loaded = true;
    }

    private void control_Unloaded(object sender, RoutedEventArgs e)
    {
      if (currentSegment != null)
        unsubscribe(currentSegment);
      loaded = false;
    }

    private void dataContextChanged(iTextSegmentVM segment)
    {
      // Returning early for the same segment avoids a needless unsubscribe, re-render and
      // resubscribe.
      if (currentSegment == segment) return;

      if (currentSegment != null)
      {
        if (loaded)
          unsubscribe(currentSegment);
        currentSegment = null;
      }

      currentSegment = segment;
      if (segment == null)
        return;

      // The first render uses the owner's current preferences; later renders receive the new
      // preferences through viewPrefsUpdated.
      segment.makeText(textBlock.Inlines, segment.owner.segmentViewPrefs);

      if (loaded)
        subscribe(segment);
    }

    private void control_dataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      dataContextChanged(e.NewValue as iTextSegmentVM);
    }

    /// <summary>
    /// The sink argument is ignored, and the text is rebuilt from whichever segment is current when
    /// the call arrives.
    /// </summary>
    void iSegmentViewPrefsUpdated.viewPrefsUpdated(iSegmentsCollection sink, SegmentViewPrefs prefs)
    {
      iTextSegmentVM vm = currentSegment;
      if (vm == null)
        return;
      vm.makeText(textBlock.Inlines, prefs);
    }
  }
}
