/*
 * A user control whose button asks its DebugLogVM data context to open the log folder, and shows
 * any exception in a failure report.
 */
namespace EngineCommon.Views {
    using System;
    using System.Windows;
    using System.Windows.Controls;


    public partial class DebugLogController : UserControl {

        public DebugLogController() {
            InitializeComponent();
        }

        private void openLogs_Click(object sender, RoutedEventArgs e) {
            ViewModels.DebugLogVM vm = DataContext as ViewModels.DebugLogVM;
            try {
                // The click is ignored when DataContext is null or is not a DebugLogVM.
                vm?.openFolder();
            }
            catch (Exception ex) {
                ViewUtils.reportFail(this, ex, "Operation failed");
            }
        }
    }
}
