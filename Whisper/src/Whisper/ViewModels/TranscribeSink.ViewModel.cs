/*
 * Collects transcribed segments through the TextSinkThreading base bound to the window's
 * dispatcher, and exports them as RTF or HTML. Display preferences come from
 * GameChatSegmentPrefsVM; its updates arrive through iSegmentPrefsHost and are raised again as
 * viewPrefsUpdated with this collection. The RTF and HTML builders are created on first use and
 * reused, so every export clears its builder first.
 */
using EngineCommon.ViewModels;
using System;
using System.Windows;

namespace Whisper.ViewModels
{
	public class TranscribeSinkVM
		: TextSinkThreading<TranscribedSegment> // Ignore Spelling: Sink
		, iSegmentsCollection
		, iSegmentPrefsHost
	{
		RtfBuilder? rtfBuilder;

		HtmlBuilder? htmlBuilder;
		readonly Window window;

		/// <summary>
		/// The base class gets the window's Dispatcher; the window itself is kept as the owner for
		/// the track selection popup.
		/// </summary>
		public TranscribeSinkVM( Window window ) : base( window.Dispatcher )
		{
			this.window = window;
			segmentPrefsVm = new GameChatSegmentPrefsVM( this ); // event-callback subscription
		}

		protected override TranscribedSegment createItem( in Segment segment )
			=> new TranscribedSegment( this, in segment );

		/// <summary>
		/// When a source has several audio tracks, the choice is left to a popup over this window.
		/// </summary>
		protected override int selectAudioTrack( EngineCommon.Audio.iAudioTrack[] tracks )
			=> Whisper.Views.SelectTrackPopup.selectTrack( tracks, window );

		// @ iSegmentsCollection
		public GameChatSegmentPrefsVM segmentPrefsVm { get; }
		SegmentViewPrefs iSegmentsCollection.segmentViewPrefs
			=> segmentPrefsVm.viewPrefs();

		/// <summary> implement <see cref="iSegmentPrefsHost"/> by forwarding this notification to subscribers </summary>
		public event Action<iSegmentsCollection, SegmentViewPrefs>? viewPrefsUpdated;
		void iSegmentPrefsHost.onViewPrefsUpdated( SegmentViewPrefs viewPrefs )
		{
			viewPrefsUpdated?.Invoke( this, viewPrefs );
		}

		void iSegmentPrefsHost.clearSegments()
		{
			segments.Clear();
		}

		/// <summary>
		/// A null windowIndex exports every segment, and a value exports only segments from that
		/// window; null comes back when the builder received no text.
		/// </summary>
		private string makeRichText( iRichTextBuilder builder, int? windowIndex )
		{
			builder.clear();
			var prefs = segmentPrefsVm.viewPrefs();
			foreach( iTextSegmentVM ts in this.segments ) {
				// apply filter
				if( !windowIndex.HasValue || windowIndex.Value == ts.windowIndex ) {
					ts.appendFormatted( builder, prefs );
				}
			}
			return builder.anyText ? builder.result() : null;
		}

		public string makeRichText()
		{
			return makeRichText( (rtfBuilder ??= new RtfBuilder()), null );
		}

		/// <summary> iSegmentsCollection </summary>
		public string? makeHtmlForClipboard( int? windowIndex )
		{
			return makeRichText( (htmlBuilder ??= new HtmlBuilder()), windowIndex );
		}

		/// <summary> iSegmentsCollection </summary>
		public string? segmentHtmlForClipboard( TranscribedSegment ts )
		{
			iRichTextBuilder builder = (htmlBuilder ??= new HtmlBuilder());
			builder.clear();
			var prefs = segmentPrefsVm.viewPrefs();
			( (iTextSegmentVM)ts ).appendFormatted( builder, prefs );
			return builder.anyText ? builder.result() : null;
		}
	}
}
