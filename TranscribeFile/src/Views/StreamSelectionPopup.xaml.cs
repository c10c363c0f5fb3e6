using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TranscribeFile.Views {
	using ViewModels;
	using EngineCommon.Views;

	public partial class StreamSelectionPopup : WindowBase {
		public StreamSelectionPopup() {
			InitializeComponent();
		}

		/// <summary>
		/// Private constructor; callers go through show so the owner and view model are always set
		/// together.
		/// </summary>
		StreamSelectionPopup( StreamSelectionVM vm ): this() {
			DataContext = vm;

			Title = vm.windowTitle;

			// Table layouts keep the designer size as a minimum and stay resizable; other layouts
			// drop the fixed size and fit their content.
			if ( vm.isTable ) {
				MinWidth = Width;
				MinHeight = Height;
				ResizeMode = ResizeMode.CanResize;
			} else {
				ClearValue( WidthProperty );
				ClearValue( HeightProperty );
				ResizeMode = ResizeMode.CanMinimize;
				SizeToContent = SizeToContent.WidthAndHeight;
			}
		}

		internal static int[] show( Window owner, StreamSelectionVM viewModel ) {
			var window = new StreamSelectionPopup( viewModel ) {
				Owner = owner
			};

			// Returns null when the dialog is closed any way other than OK, which callers treat as
			// cancellation.
			return window.ShowDialog() == true ? viewModel.makeResult() : null;
		}

		void ok_Click( object sender, RoutedEventArgs e ) {
			if ( !( DataContext is StreamSelectionVM viewModel ) ) return;

			// OK only closes the dialog once every file has a stream chosen, so a successful
			// result is always complete.
			if ( !viewModel.allSelected() ) {

				MessageBox.Show( this, "Please select the streams to transcribe.", Title, MessageBoxButton.OK,
					MessageBoxImage.Asterisk );

				return;
			}

			DialogResult = true;
		}

		void comboBox_Loaded( object sender, RoutedEventArgs e ) {
			if ( !( sender is ComboBox combo ) ) return;

			// The value-changed handler stays attached until the combo box unloads, so a later
			// ItemsSource change recomputes the minimum width.
			if ( setComboboxMinWidth( combo ) ) return;

			// an ItemsSource wasn't assigned yet; wait until it is and then calculate the minimum width
			var dpd = DependencyPropertyDescriptor.FromProperty( ItemsControl.ItemsSourceProperty,
				typeof( ItemsControl ) );

			dpd.AddValueChanged( combo, itemsAssigned );
			// The descriptor would otherwise keep the combo box and this window alive
			combo.Unloaded += ( s, a ) => dpd.RemoveValueChanged( combo, itemsAssigned );
		}

		void itemsAssigned( object sender, System.EventArgs e ) {
			if ( !( sender is ComboBox combo ) ) return;
			setComboboxMinWidth( combo );
		}

		// returns false when the control doesn't have an ItemsSource yet
		bool setComboboxMinWidth( ComboBox combo ) {
			if ( !( combo.ItemsSource is IEnumerable source ) ) return false;

			double width = ViewUtils.maximumItemWidth( combo, toStrings( source ) );
			combo.MinWidth = width + 32; // +32 for padding plus some cushion

			return true;
		}

		/// <summary>
		/// Items are shown through ToString, so the measured width matches the text the combo box
		/// displays.
		/// </summary>
		internal static IEnumerable<string> toStrings( IEnumerable source ) {
			foreach ( object item in source )
				yield return item.ToString();
		}
	}
}
