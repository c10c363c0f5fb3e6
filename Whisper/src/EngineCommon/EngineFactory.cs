/*
 * Managed front end to a native engine factory. The static constructor gets the factory once from
 * Exports and reports it back, and each engine method below forwards to it. Results the engine
 * hands over through callbacks, such as adapter lists, model config entries and compressed crash
 * dumps, are collected into managed objects using sink classes, GCHandles and delegates. Failures
 * reported as HRESULTs are rethrown as exceptions, and the colour helpers forward straight to
 * Exports.
 */
using System;
using System.Numerics;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using WhisperClient;

namespace EngineCommon
{
    public static class EngineFactory
    {
        /// <summary>
        /// Set once by the static constructor and used by the methods below; if that constructor
        /// throws, any later use of the class raises TypeInitializationException.
        /// </summary>
        private static readonly iEngineFactory impl;

        static EngineFactory()
        {
            impl = Exports.createFactory();
            Exports.createdFactory(impl);
        }
        public static Licensing.LicenseType startup()
        {
            return impl.checkLicense();
        }
        /// <summary>
        /// Expects resize before setItem: arr stays null until resize allocates it, so a setItem
        /// arriving first would throw, and the wrapper reports that as an HRESULT.
        /// </summary>
        private sealed class ListSink : iGraphicAdaptersSink
        {
            public AdapterDesc[] arr = null!;

            void iGraphicAdaptersSink.resize(int count)
            {
                arr = new AdapterDesc[count];
            }

            void iGraphicAdaptersSink.setItem(int idx, in AdapterDesc desc)
            {
                arr[idx] = desc;
            }
        }

        /// <summary>
        /// The array is filled during impl.listGraphicAdapters through the sink's callbacks and is
        /// returned as it stands afterwards.
        /// </summary>
        public static AdapterDesc[] listGraphicAdapters()
        {
            var sink = new ListSink();
            impl.listGraphicAdapters(sink);
            return sink.arr;
        }
        public static eModelType getModelType(string path)
        {
            return impl.getModelType(path);
        }
        public static Whisper.iWhisperTranscribe loadWhisper(in ModelOptions options)
        {
            return impl.loadWhisper(in options);
        }
        public static Voxtral.iVoxtralTranscribe loadVoxtral(in Voxtral.VoxtralModelOptions options)
        {
            return impl.loadVoxtral(in options);
        }
        public static Vector3 hsvFromRgb(uint bgr)
        {
            return Exports.hsvFromRgb(bgr);
        }
        public static Vector3 hsvInterpolate(Vector3 a, Vector3 b, float amount)
        {
            return Exports.hsvInterpolate(a, b, amount);
        }
        public static uint rgbFromHsv(Vector3 hsv)
        {
            return Exports.rgbFromHsv(hsv);
        }
        public static Task<RpcClientProxy> connectToServer(string host, int timeout)
        {
            return RpcClientProxy.connect(impl, host, timeout);
        }
        public static Benchmark.iEngineBenchmark createBenchmark()
        {
            return impl.createBenchmark();
        }
        public static Options.BackendCapabilities backendCapsQuery(in Options.BackendCapsKey key)
        {
            return impl.backendCapsQuery(in key);
        }
        public static bool backendCapsLookup(in Options.BackendCapsKey key, out Options.BackendCapabilities backendCaps)
        {
            return impl.backendCapsLookup(in key, out backendCaps);
        }
        /// <summary>
        /// Carries results out of the native callback: the copied entries, an optional timestamp,
        /// and any exception captured in the callback so it can be rethrown with its original type
        /// and stack.
        /// </summary>
        private sealed class ConfigsResult
        {
            public GpuSetup.ModelConfigEntry[] entries = null!;
            public DateTime? timestamp;
            public ExceptionDispatchInfo? fail;
        }
        /// <summary>
        /// Kept in a static field so the delegate handed to native code stays referenced and is not
        /// collected.
        /// </summary>
        private static readonly GpuSetup.pfnConfigEntries pfnConfig = modelConfigCallback;

        public static ReadOnlySpan<GpuSetup.ModelConfigEntry> lookupModelConfig(in GpuSetup.ModelConfigAdapter gpu, string model, out DateTime? timestamp)
        {
            var result = new ConfigsResult();
            // The handle lets the native call carry the result object as an opaque pointer, which
            // the callback turns back into the object.
            var handle = GCHandle.Alloc(result, GCHandleType.Normal);
            try
            {
                impl.lookupModelConfig(in gpu, model, pfnConfig, GCHandle.ToIntPtr(handle));
                timestamp = result.timestamp;
                return result.entries;
            }
            catch
            {
                // If the callback captured a managed exception, that exception is rethrown rather
                // than whatever the native call raised; otherwise the current exception is
                // rethrown unchanged.
                result.fail?.Throw();
                throw;
            }
            finally
            {
                // Freed on every path, including failures, so the result object is not pinned as a
                // root indefinitely.
                handle.Free();
            }
        }

        /// <summary>
        /// Copies the native entries into a managed array before returning. A timestamp of 0 means
        /// none; any other value is read as a UTC Windows FILETIME. Exceptions never propagate into
        /// native code: they are returned as an HRESULT and, when possible, stored for
        /// lookupModelConfig to rethrow.
        /// </summary>
        private static unsafe int modelConfigCallback(System.IntPtr rsi, int length, System.IntPtr pv, long timestamp)
        {
            ConfigsResult? result = null;
            try
            {
                result = (ConfigsResult)GCHandle.FromIntPtr(pv).Target!;
                var span = new ReadOnlySpan<GpuSetup.ModelConfigEntry>((void*)rsi, length);
                result.entries = span.ToArray();
                if (timestamp!=0)
                {
                    result.timestamp = DateTime.FromFileTimeUtc(timestamp);
                }
                return 0;
            }
            catch (System.Exception ex)
            {
                // result is still null if resolving the handle itself failed, and then only the
                // HRESULT reports the error.
                if (result!=null)
                    result.fail = ExceptionDispatchInfo.Capture(ex);
                return ex.HResult;
            }
        }
        public static GpuSetup.ModelConfigEntry lookupConfig(in GpuSetup.ModelConfigAdapter gpu, string model)
        {
            return impl.lookupConfig(in gpu, model);
        }
        public static DateTime? userGpuConfigTimestamp()
        {
            long timestamp = impl.userGpuConfigTimestamp();
            // Same convention as the callback: 0 means no timestamp, otherwise a UTC FILETIME.
            return timestamp!=0 ? DateTime.FromFileTimeUtc(timestamp) : null;
        }
        /// <summary>
        /// Returns a task that the engine's callback completes: a negative HRESULT faults it, and
        /// any other value makes the packed dump summary its result.
        /// </summary>
        public static Task<PackedCrashDumps> compressCrashDumps()
        {
            var tcs = new TaskCompletionSource<PackedCrashDumps>();
            GCHandle keepAlive = default;
            pfnCompressedDumps pfn = (int hr, in PackedCrashDumps pcd, System.IntPtr pv) =>
            {
                if (hr<0)
                    tcs.TrySetException(Marshal.GetExceptionForHR(hr)!);
                else
                    tcs.TrySetResult(pcd);
                // The callback frees its own handle, which ends the delegate's lifetime;
                // IsAllocated keeps the handle from being freed twice.
                if (keepAlive.IsAllocated)
                    keepAlive.Free();
                return 0;
            };
            // The engine calls back after this method returns, so the delegate stays rooted until
            // then.
            keepAlive = GCHandle.Alloc(pfn);
            try
            {
                AotConventions.throwForHR(impl.compressCrashDumps(pfn, 0));
            }
            catch
            {
                // If starting the job throws, the handle is freed here and the exception
                // propagates, so no task is returned.
                if (keepAlive.IsAllocated)
                    keepAlive.Free();
                throw;
            }
            return tcs.Task;
        }
    }
}
