/*
 * Wraps a managed progress action as the native progress callback type and runs each update on the
 * given WPF dispatcher's thread. Calls from other threads are queued with BeginInvoke and return
 * at once, while calls already on that thread run inline. An exception thrown here becomes its
 * HResult instead of reaching native code, and 0 means success.
 */
using System;
using System.Windows.Threading;

namespace EngineCommon
{
    public static class WpfUtils
    {
        public static pfnProgressCallback nativeProgressCallback(this Action<double> pfn, Dispatcher dispatcher)
        {
            return (upd) =>
            {
                try
                {
                    if (!dispatcher.CheckAccess())
                    {
                        dispatcher.BeginInvoke(pfn, upd);
                    }
                    else
                    {
                        pfn(upd);
                    }
                    return 0;
                }
                catch (Exception ex)
                {
                    return ex.HResult;
                }
            };
        }
    }
}
