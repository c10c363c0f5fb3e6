using EngineCommon.ViewModels;

namespace EngineCommon.Views {
    public partial class GpuComputePrefsPopup : WindowBase {
        public GpuComputePrefsPopup() {
            InitializeComponent();
        }

        /// <summary>
        /// The dialog returns true only when the view model saves successfully; a missing view
        /// model counts as failure.
        /// </summary>
        private void ok_click(object sender, System.Windows.RoutedEventArgs e) {
            GpuComputePrefsVM xref = DataContext as GpuComputePrefsVM;
            DialogResult = xref?.savePreferences() ?? false;
        }

        private void cancel_click(object sender, System.Windows.RoutedEventArgs e) {
            DialogResult = false;
        }
    }
}
