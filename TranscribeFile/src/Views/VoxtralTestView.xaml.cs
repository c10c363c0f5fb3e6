/*
 * Code-behind for a second interactive transcription view that forwards its buttons to the
 * iTranscribeVM in DataContext. It offers only a plain-text copy of the whole transcript.
 */
using System.Windows;
using System.Windows.Controls;

namespace TranscribeFile.Views {
	using EngineCommon.Views;
	using ViewModels;

	public partial class VoxtralTestView: UserControl {
		public VoxtralTestView() {
			InitializeComponent();
		}

		iTranscribeVM viewModel => DataContext as iTranscribeVM;

		void browseAudio_click( object sender, RoutedEventArgs e ) {
			viewModel?.browseForAudio();
		}

		void transcribe_Click( object sender, RoutedEventArgs e ) {
			viewModel?.transcribeFile();
		}

		void cancel_click( object sender, RoutedEventArgs e ) {
			viewModel?.actCancel();
		}

		void next_click( object sender, RoutedEventArgs e ) {
			viewModel?.actNext();
		}

		void back_click( object sender, RoutedEventArgs e ) {
			viewModel?.actBack();
		}

		/// <summary>
		/// Once loaded, the scroll viewer is handed to SegmentAutoScroll together with this view's
		/// dispatcher.
		/// </summary>
		void scrollViewer_Loaded( object sender, RoutedEventArgs e ) {
			SegmentAutoScroll.setupView( (ScrollViewer)sender, Dispatcher );
		}

		void copyText_Click( object sender, RoutedEventArgs e ) {
			viewModel?.copyText( false, eCopySource.All, null );
		}
	}
}
