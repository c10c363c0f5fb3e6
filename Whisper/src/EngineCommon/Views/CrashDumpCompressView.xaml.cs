/*
 * Shows crash dump compression as a task the host waits on. With no dump files in the local
 * folder, the task completes in the constructor and completedSynchronously is set. Otherwise
 * compression starts at once, its outcome or error replaces the progress indicator with a message,
 * and the Continue button completes the task.
 */
namespace EngineCommon.Views {
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using EngineCommon.ViewModels;

    /// <summary>
    /// Compresses the crash dumps the engine saved, then shows the result until the user goes on.
    /// </summary>
    public partial class CrashDumpCompressView : UserControl, iCrashDumpCompress {
        readonly TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
        readonly IDisposable? taskReg;

        public CrashDumpCompressView() {
            InitializeComponent();
            if (!anyDumps()) {
                completedSynchronously = true;
                tcs.SetResult(true);
                return;
            }
            // Closing the window cancels the task.
            taskReg = PendingTask.register(tcs);
            compress();
        }

        public bool completedSynchronously { get; }

        public Task pendingTask => tcs.Task;

        static bool anyDumps() {
            string folder = DisableCrashDumpsVM.localPath();
            // A missing folder and a folder with no *.dmp files both count as nothing to compress.
            return Directory.Exists(folder) && Directory.EnumerateFiles(folder, "*.dmp").Any();
        }

        async void compress() {
            try {
                var result = await EngineFactory.compressCrashDumps();
                tbMessage.Text = $"{MiscUtils.pluralString(result.found, "crash dump")} found, {result.compressed} compressed to {result.location}";
            }
            catch (Exception ex) {
                tbMessage.Text = LineWrapper.failMessage("Unable to compress crash dumps.", ex);
            }
            // Runs after success and failure alike, so the user can always continue.
            progress.Visibility = Visibility.Collapsed;
            btnContinue.Visibility = Visibility.Visible;
        }

        private void continue_click(object sender, RoutedEventArgs e) {
            taskReg?.Dispose();
            // TrySetResult does nothing when the task has already ended, where SetResult would
            // throw.
            tcs.TrySetResult(true);
        }
    }
}
