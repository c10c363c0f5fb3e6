/*
 * A user control whose button asks its DisableCrashDumpsVM data context to open a folder, and
 * shows any exception in a failure report.
 */
namespace EngineCommon.Views {
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public partial class CrashDumpPrefView : UserControl {
        public CrashDumpPrefView() {
            InitializeComponent();
        }

        private void openFolder_Click(object sender, RoutedEventArgs e) {
            ViewModels.DisableCrashDumpsVM vm = DataContext as ViewModels.DisableCrashDumpsVM;
            try {
                // Nothing happens when DataContext is null or is not a DisableCrashDumpsVM.
                vm?.openFolder();
            }
            catch (Exception ex) {
                ViewUtils.reportFail(this, ex, "Operation failed");
            }
        }
    }
}
