/*
 * Keeps at most one pending TaskCompletionSource that cancel can cancel. register stores a cancel
 * action in the static field and returns a handle whose Dispose clears that field. cancel sets the
 * source to cancelled and then pumps the WPF dispatcher once. A later register replaces the
 * earlier one, and disposing either handle clears the field.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace EngineCommon.ViewModels
{
    public static class PendingTask
    {
        public static IDisposable register<T>(TaskCompletionSource<T> tcs) => Impl.create(tcs);
        public static void cancel()
        {
            if (task == null) return;
            task.cancel();
            doEvents();
        }

        // Let the dispatcher process its queue once, so the continuations of the
        // cancelled task get a chance to run.
        private static void doEvents()
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(
                DispatcherPriority.Background, new DispatcherOperationCallback(exitFrame), frame);
            // PushFrame runs a nested loop until exitFrame, queued at Background priority, sets
            // Continue to false, which happens after higher-priority work has run.
            Dispatcher.PushFrame(frame);
        }
        internal static object exitFrame(object f) { ((DispatcherFrame)f).Continue = false; return null; }

        private static Impl task;

        sealed class Impl : IDisposable
        {
            public readonly Action cancel;
            public static IDisposable create<T>(TaskCompletionSource<T> tcs) =>
                task = new Impl(() => { tcs.TrySetCanceled(); });
            private Impl(Action cancel)
            {
                this.cancel = cancel;
            }

            void IDisposable.Dispose()
            {
                task = null;
            }
        }
    }
}
