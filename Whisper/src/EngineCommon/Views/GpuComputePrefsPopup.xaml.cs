/*
 * A preferences dialog whose handlers pass all work to its GpuComputePrefsVM data context. OK
 * saves, while Cancel closes without saving. The queue depth buttons edit the text box rather than
 * the model. Reset and the folder button also call into the view model.
 */
using EngineCommon.ViewModels;

namespace EngineCommon.Views {
    public partial class GpuComputePrefsPopup : WindowBase {
        public GpuComputePrefsPopup() {
            InitializeComponent();
        }

        private void ok_click(object sender, System.Windows.RoutedEventArgs e) {
            GpuComputePrefsVM vm = DataContext as GpuComputePrefsVM;
            // A missing view model or a false result from savePreferences gives false. Setting
            // DialogResult closes a window shown with ShowDialog.
            DialogResult = vm?.savePreferences() ?? false;
        }

        private void cancel_click(object sender, System.Windows.RoutedEventArgs e) {
            DialogResult = false;
        }

        /// <summary>
        /// Typed values outside the backend's range are clamped when the box loses focus.
        /// </summary>
        private void queueDepth_LostFocus(object sender, System.Windows.RoutedEventArgs e) {
            (DataContext as GpuComputePrefsVM)?.queueDepth.onLostFocus();
        }

        private void queueDec_click(object sender, System.Windows.RoutedEventArgs e) => stepQueueDepth(-1);

        private void queueInc_click(object sender, System.Windows.RoutedEventArgs e) => stepQueueDepth(1);

        /// <summary>
        /// Goes through the text box, whose binding sets the value and updates the buttons.
        /// </summary>
        private void stepQueueDepth(int delta) {
            // With display 4, the decrement button writes "3" to tbQueueDepth. The step is ignored
            // without a GpuComputePrefsVM.
            if (DataContext is GpuComputePrefsVM vm)
                tbQueueDepth.Text = (vm.queueDepth.display + delta).ToString();
        }

        private void reset_click(object sender, System.Windows.RoutedEventArgs e) {
            (DataContext as GpuComputePrefsVM)?.prefsReset.reset();
        }

        private void nvAftermathFolder_click(object sender, System.Windows.RoutedEventArgs e) {
            // An exception from opening the folder is shown to the user instead of escaping the
            // click handler.
            try {
                (DataContext as GpuComputePrefsVM)?.nvAftermath.openFolder();
            }
            catch (System.Exception ex) {
                ViewUtils.reportFail(this, ex, "Operation failed");
            }
        }
    }
}
