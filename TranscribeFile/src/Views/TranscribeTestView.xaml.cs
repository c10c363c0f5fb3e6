/*
 * Code-behind for an interactive transcription view. Each button handler forwards to the
 * iTranscribeVM in DataContext. The copy handlers choose plain or rich text and whether to copy
 * everything, one window or one segment.
 */
using System.Windows;
using System.Windows.Controls;

namespace TranscribeFile.Views {
	using ViewModels;
	using Whisper.ViewModels;

	public partial class TranscribeTestView: UserControl {
		public TranscribeTestView() {
			InitializeComponent();
		}

		/// <summary>
		/// null when DataContext is missing or of another type; the ?. calls then make every
		/// handler do nothing.
		/// </summary>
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

		void advancedOptions_Click( object sender, RoutedEventArgs e ) {
			viewModel?.advancedOptions();
		}

		void copyText_Click( object sender, RoutedEventArgs e ) {
			// Copying everything needs no reference segment, so null is passed.
			viewModel?.copyText( false, eCopySource.All, null );
		}

		void copyRichText_Click( object sender, RoutedEventArgs e ) {
			viewModel?.copyText( true, eCopySource.All, null );
		}

		/// <summary>
		/// The clicked element's DataContext is its segment; the result is null when it isn't a
		/// TranscribedSegment.
		/// </summary>
		static TranscribedSegment getSegment( object sender ) {
			return ( sender as FrameworkElement )?.DataContext as TranscribedSegment;
		}

		/// <summary>
		/// Window and Segment copies take the clicked segment as their reference point.
		/// </summary>
		void copyWindowText_Click( object sender, RoutedEventArgs e ) {
			viewModel?.copyText( false, eCopySource.Window, getSegment( sender ) );
		}

		void copyWindowRichText_Click( object sender, RoutedEventArgs e ) {
			viewModel?.copyText( true, eCopySource.Window, getSegment( sender ) );
		}

		void copySegmentText_Click( object sender, RoutedEventArgs e ) {
			viewModel?.copyText( false, eCopySource.Segment, getSegment( sender ) );
		}

		void copySegmentRichText_Click( object sender, RoutedEventArgs e ) {
			viewModel?.copyText( true, eCopySource.Segment, getSegment( sender ) );
		}
	}
}
