/*
 * Renders one transcript segment's text into a TextBlock. Rendering calls the segment's makeText
 * with view prefs from the segment's owner and this control's timestamps flag. Subscriptions to
 * the segment and its owner are held only while the control is loaded, with Loaded and Unloaded
 * adding and removing them. On a DataContext change, the old segment's subscriptions are swapped
 * for the new ones and rendering is deferred to a Background-priority dispatcher pass.
 */
using System;
using System.Windows;
using Voxtral.ViewModels;

namespace Voxtral.Views;

// Text viewer for a transcript segment
public partial class VoxtralTextView : System.Windows.Controls.UserControl
{

	// Construction
	public VoxtralTextView()
	{
		InitializeComponent();
		DataContextChanged += control_dataContextChanged;
		// This handles a DataContext already set at construction. The loaded flag is still false
		// here, so subscribing waits for Loaded.
		dataContextChanged( DataContext as iTextSegmentVM );
		Loaded += control_Loaded;
		Unloaded += control_Unloaded;
	}
	void subscribe( iTextSegmentVM segment )
	{
		segment.textUpdated += segment_textUpdated;
		// The owner's prefs event is also observed, so a change of highlight mode re-renders this
		// segment.
		segment.owner.viewPrefsUpdated += owner_prefsUpdated;
	}
	void unsubscribe( iTextSegmentVM segment )
	{
		segment.textUpdated -= segment_textUpdated;
		segment.owner.viewPrefsUpdated -= owner_prefsUpdated;
	}
	void control_Loaded( object sender, RoutedEventArgs e )
	{
		if( currentSegment != null )
			subscribe( currentSegment );

		loaded = true;
	}
	void control_Unloaded( object sender, RoutedEventArgs e )
	{
		if( currentSegment != null )
			unsubscribe( currentSegment );

		loaded = false;
	}
	async void dataContextChanged( iTextSegmentVM? segment )
	{
		if( currentSegment == segment )
			return;

		if( currentSegment != null ) {
			// Unsubscribing happens only when loaded, matching the only state in which subscribe
			// was called, so each add and remove stay paired.
			if( loaded )
				unsubscribe( currentSegment );
			currentSegment = null;
		}

		// Clear UI
		textBlock.Inlines.Clear();
		if( segment == null )
			return;

		currentSegment = segment;
		if( loaded )
			subscribe( segment );

		// Render the text on a later dispatcher pass
		try {
			await System.Windows.Threading.Dispatcher.Yield( System.Windows.Threading.DispatcherPriority.Background );
			// By this point the context may have changed again; only the segment still shown is
			// rendered.
			if( currentSegment == segment )
				segment_textUpdated( segment );
		} catch( Exception err ) {
			// Because the method is async void, exceptions are logged here instead of escaping to
			// the dispatcher.
			Cgml.Logger.Warning( "VoxtralTextView.dataContextChanged: " + err.Message.Trim() );
		}
	}
	void control_dataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
	{
		dataContextChanged( e.NewValue as iTextSegmentVM );
	}

	// Update the display value
	void segment_textUpdated( iTextSegmentVM obj )
	{
		// A text update renders with the owner's current prefs, whereas owner_prefsUpdated uses
		// the prefs passed with the event.
		obj.makeText( textBlock, obj.owner.segmentViewPrefs, timestamps );
	}
	void owner_prefsUpdated( iTextHost host, TextViewPrefs prefs )
	{
		if( currentSegment != null )
			currentSegment.makeText( textBlock, prefs, timestamps );
	}

	// XAML properties
	public bool timestamps { get; set; }

	// Backings and state
	iTextSegmentVM? currentSegment;
	bool loaded;
}
