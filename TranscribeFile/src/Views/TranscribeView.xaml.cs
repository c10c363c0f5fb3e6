/*
 * Code-behind for the batch transcription screen. Button clicks, browse actions, dropped data and
 * clearing of the input list all go to the TranscribeVM in DataContext; without one, each handler
 * does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace TranscribeFile.Views {
	using ViewModels;

	public partial class TranscribeView: UserControl {
		public TranscribeView() {
			InitializeComponent();
		}

		TranscribeVM viewModel => DataContext as TranscribeVM;

		void cancel_click( object sender, RoutedEventArgs e ) {
			viewModel?.actCancel();
		}

		void back_click( object sender, RoutedEventArgs e ) {
			viewModel?.actBack();
		}

		void transcribe_click( object sender, RoutedEventArgs e ) {
			viewModel?.actTranscribe();
		}

		void browseInputFile( object sender, RoutedEventArgs e ) {
			viewModel?.browseAudioFile();
		}

		void browseInputFolder( object sender, RoutedEventArgs e ) {
			viewModel?.browseAudioFolder();
		}

		void browseOutputFolder( object sender, RoutedEventArgs e ) {
			viewModel?.browseOutputFolder();
		}

		/// <summary>
		/// The dropped data object is handed unchanged to the input file collection.
		/// </summary>
		void itemsControl_Drop( object sender, DragEventArgs e ) {
			viewModel?.inputFiles.drop( e.Data );
		}
		
		void removeAll_Click( object sender, RoutedEventArgs e ) {
			viewModel?.inputFiles.removeAll();
		}
	}
}
