/*
 * A window that satisfies iCrashDumpCompress by passing both of its members through to the theView
 * element it hosts.
 */
namespace EngineCommon.Views {
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;

    public partial class CrashDumpCompressPopup : Window, iCrashDumpCompress {
        public CrashDumpCompressPopup() {
            InitializeComponent();
        }

        public bool completedSynchronously => theView.completedSynchronously;

        public Task pendingTask => theView.pendingTask;
    }
}
