/*
 * Bridges two benchmark interfaces between managed code and the native engine through ComLight.
 * BenchmarkSinkMarshal goes one way only: toNative wraps a managed iBenchmarkSink behind a vtable
 * of eleven callback delegates built by managedDelegates, and toManaged accepts nothing but a null
 * pointer. EngineBenchmarkMarshal goes the other way: toManaged builds an iEngineBenchmark_proxy
 * around a native pointer, and toNative hands back the pointer held by such a proxy, retaining it
 * first when asked. In both classes toManaged maps a null pointer to null.
 */
using ComLight;
using System;

namespace EngineCommon.Benchmark
{
    /// <summary>
    /// Managed-to-native only: the engine can call into a managed sink but cannot hand one back.
    /// </summary>
    internal static class BenchmarkSinkMarshal
    {
        /// <summary>
        /// Interface ID handed to ManagedWrapper when the sink is wrapped for native code.
        /// </summary>
        internal static readonly Guid s_iid = new Guid(0xcf7afafa, 0x34b1, 0x4329, 0xac, 0xeb, 0x38, 0xea, 0x2e, 0x80, 0x6b, 0x97);
        /// <summary>
        /// One cached delegate instance, so toNative does not allocate a new method-group delegate
        /// on every wrap.
        /// </summary>
        static readonly Func<iBenchmarkSink, Delegate[]> s_factory = managedDelegates;

        /// <summary>
        /// Every callback catches exceptions and returns their HRESULT, since an exception must not
        /// unwind into native frames.
        /// </summary>
        static Delegate[] managedDelegates(iBenchmarkSink obj)
        {
            // The native this pointer is ignored by every callback; each lambda closes over obj,
            // so one delegate set serves one managed sink.
            iBenchmarkSink_native.shouldCancel onShouldCancel = (pThis) =>
            {
                try
                {
                    // Returns 0 when cancel is requested and 1 to continue; inverting this flips
                    // the meaning for the engine.
                    return !obj.shouldCancel() ? 1 : 0;
                }
                catch (Exception ex)
                {
                    return ex.HResult;
                }
            };
            // The test descriptor arrives by readonly reference and is forwarded with in, so the
            // sink reads the caller's data without a copy.
            iBenchmarkSink_native.testStarting onTestStarting = (nint pThis, in BenchmarkTest test) =>
            {
                try
                {
                    obj.testStarting(in test);
                    // Zero is S_OK, the success HRESULT the engine expects from each callback.
                    return 0;
                }
                catch (Exception ex)
                {
                    return ex.HResult;
                }
            };
            // The progress value is forwarded unchanged; no range check happens here.
            iBenchmarkSink_native.progressTestUpdate onProgressTestUpdate = (nint pThis, in BenchmarkTest test, double progress) =>
            {
                try
                {
                    obj.progressTestUpdate(in test, progress);
                    return 0;
                }
                catch (Exception ex)
                {
                    return ex.HResult;
                }
            };
            iBenchmarkSink_native.testCompleted onTestCompleted = (nint pThis, in BenchmarkResult result) =>
            {
                try
                {
                    obj.testCompleted(in result);
                    return 0;
                }
                catch (Exception ex)
                {
                    return ex.HResult;
                }
            };
            // The native failure code and message are passed straight to the sink, which only
            // observes them.
            iBenchmarkSink_native.testFailed onTestFailed = (nint pThis, in BenchmarkTest test, int hr, string why) =>
            {
                try
                {
                    obj.testFailed(in test, hr, why);
                    return 0;
                }
                catch (Exception ex)
                {
                    return ex.HResult;
                }
            };
            // remainingTest is forwarded as given.
            iBenchmarkSink_native.benchmarkThermalReset onThermalReset = (pThis, remainingTest) =>
            {
                try
                {
                    obj.benchmarkThermalReset(remainingTest);
                    return 0;
                }
                catch (Exception ex)
                {
                    return ex.HResult;
                }
            };
            // The adapter info travels by readonly reference, while the names and model type go by
            // value.
            iBenchmarkSink_native.benchmarkStarting onBenchmarkStarting = (nint pThis, string gpuName, in AdapterInfo gpuInfo, string modelName, eModelType modelType) =>
            {
                try
                {
                    obj.benchmarkStarting(gpuName, in gpuInfo, modelName, modelType);
                    return 0;
                }
                catch (Exception ex)
                {
                    return ex.HResult;
                }
            };
            iBenchmarkSink_native.backendInfo onBackendInfo = (nint pThis, in BackendInfo backendInfo) =>
            {
                try
                {
                    obj.backendInfo(in backendInfo);
                    return 0;
                }
                catch (Exception ex)
                {
                    return ex.HResult;
                }
            };
            // rsi and length are passed through without any check.
            iBenchmarkSink_native.plannedTests onPlannedTests = (pThis, rsi, length) =>
            {
                try
                {
                    obj.plannedTests(rsi, length);
                    return 0;
                }
                catch (Exception ex)
                {
                    return ex.HResult;
                }
            };
            iBenchmarkSink_native.benchmarkComplete onBenchmarkComplete = (pThis) =>
            {
                try
                {
                    obj.benchmarkComplete();
                    return 0;
                }
                catch (Exception ex)
                {
                    return ex.HResult;
                }
            };
            iBenchmarkSink_native.benchmarkFailed onBenchmarkFailed = (pThis, hr, why) =>
            {
                try
                {
                    obj.benchmarkFailed(hr, why);
                    return 0;
                }
                catch (Exception ex)
                {
                    return ex.HResult;
                }
            };
            // Array order must match the native vtable order of the sink interface; reordering
            // routes calls to the wrong method.
            return [onShouldCancel, onTestStarting, onProgressTestUpdate, onTestCompleted, onTestFailed, onThermalReset, onBenchmarkStarting, onBackendInfo, onPlannedTests, onBenchmarkComplete, onBenchmarkFailed];
        }

        /// <summary>
        /// attach has no effect here, since no proxy is ever created.
        /// </summary>
        internal static iBenchmarkSink toManaged(nint nativePointer, bool attach)
        {
            // A null pointer maps to null; any other pointer throws, as native-to-managed is
            // unsupported.
            if (nativePointer == IntPtr.Zero)
            {
                return null;
            }
            else
            {
                throw new NotSupportedException("EngineCommon.Benchmark.iBenchmarkSink doesn't support native to managed marshaling direction");
            }
        }

        /// <summary>
        /// addRef is handed to wrapManagedOneWay unchanged, together with the cached factory and
        /// the interface ID.
        /// </summary>
        internal static nint toNative(iBenchmarkSink obj, bool addRef)
        {
            // Wraps the managed object behind a native vtable built from the delegates above.
            return ManagedWrapper.wrapManagedOneWay(obj, addRef, s_factory, in s_iid);
        }
    }

    /// <summary>
    /// Opposite direction to the sink: native engine objects become managed proxies, and only those
    /// proxies can be turned back into pointers.
    /// </summary>
    internal static class EngineBenchmarkMarshal
    {
        internal static readonly Guid s_iid = new Guid(0x4aad76a5, 0x241e, 0x49dc, 0xad, 0xd8, 0xa4, 0x02, 0xd2, 0x48, 0x25, 0xa5);

        /// <summary>
        /// attach is forwarded to the proxy, which takes over the native pointer on those terms.
        /// </summary>
        internal static iEngineBenchmark toManaged(nint nativePointer, bool attach)
        {
            if (nativePointer == IntPtr.Zero)
            {
                return null;
            }
            else
            {
                return iEngineBenchmark_proxy.create(nativePointer, attach);
            }
        }

        /// <summary>
        /// A null object maps to a zero pointer, so native code receives an empty interface.
        /// </summary>
        internal static nint toNative(iEngineBenchmark obj, bool addRef)
        {
            if (obj == null)
            {
                return IntPtr.Zero;
            }
            else
            {
                // Only proxies around a native object can be passed back; a purely managed
                // implementation throws.
                if (obj is RuntimeClass wrapped)
                {
                    // With addRef set, retainObject runs before the raw pointer leaves the proxy;
                    // with it clear the pointer is returned as it is.
                    if (addRef)
                        wrapped.retainObject();
                    return wrapped.nativePointer;
                }
                else
                {
                    throw new NotSupportedException("EngineCommon.Benchmark.iEngineBenchmark doesn't support managed to native marshaling direction");
                }
            }
        }
    }
}
