/*
 * Declares the COM contract between managed code and the native benchmark. iEngineBenchmark is
 * implemented natively and is reached through a proxy. iBenchmarkSink is implemented in managed
 * code and receives the engine's progress and results. iBenchmarkSink_native gives the native
 * signature of each sink method, so the sink's methods can be called by the engine as stdcall
 * functions. iEngineBenchmark_proxy wraps a native object pointer together with the virtual table
 * read from it.
 */
using ComLight;
using System;
using System.Runtime.InteropServices;

namespace EngineCommon.Benchmark
{
    /// <summary>
    /// A GPU benchmark, implemented natively.
    /// </summary>
    [ComInterface("4aad76a5-241e-49dc-add8-a402d24825a5", Exports.impl)]
    public interface iEngineBenchmark : IDisposable
    {
    }

    /// <summary>
    /// Implemented in managed code; the engine reports the benchmark's progress and results here.
    /// </summary>
    [ComInterface("cf7afafa-34b1-4329-aceb-38ea2e806b97", Exports.callback)]
    public interface iBenchmarkSink
    {
        bool shouldCancel();
        /// <summary>
        /// The per-test methods take their records as read-only references rather than copies.
        /// </summary>
        void testStarting(in BenchmarkTest test);
        void progressTestUpdate(in BenchmarkTest test, double progress);
        void testCompleted(in BenchmarkResult result);
        void testFailed(in BenchmarkTest test, int hr, string why);
        void benchmarkThermalReset(int remainingTest);
        void benchmarkStarting(string gpuName, in AdapterInfo gpuInfo, string modelName, eModelType modelType);
        void backendInfo(in BackendInfo backendInfo);
        /// <summary>
        /// rsi points at length BenchmarkTest records.
        /// </summary>
        void plannedTests(IntPtr rsi, int length);
        void benchmarkComplete();
        void benchmarkFailed(int hr, string why);
    }

    /// <summary>
    /// Each delegate mirrors the sink method of the same name, with the object pointer pThis added
    /// first and an int status returned in place of the managed result.
    /// </summary>
    internal static class iBenchmarkSink_native
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int shouldCancel(nint pThis);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int testStarting(nint pThis, in BenchmarkTest test);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int progressTestUpdate(nint pThis, in BenchmarkTest test, double progress);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int testCompleted(nint pThis, in BenchmarkResult result);
        /// <summary>
        /// Strings marked LPWStr cross as pointers to null-terminated UTF-16 text.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int testFailed(nint pThis, in BenchmarkTest test, int hr, [MarshalAs(UnmanagedType.LPWStr)] string why);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int benchmarkThermalReset(nint pThis, int remainingTest);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int benchmarkStarting(nint pThis, [MarshalAs(UnmanagedType.LPWStr)] string gpuName, in AdapterInfo gpuInfo, [MarshalAs(UnmanagedType.LPWStr)] string modelName, eModelType modelType);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int backendInfo(nint pThis, in BackendInfo backendInfo);
        /// <summary>
        /// The records stay in native memory here, and only the pointer and the count cross.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int plannedTests(nint pThis, IntPtr rsi, int length);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int benchmarkComplete(nint pThis);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int benchmarkFailed(nint pThis, int hr, [MarshalAs(UnmanagedType.LPWStr)] string why);
    }

    internal sealed class iEngineBenchmark_proxy : RuntimeClass, iEngineBenchmark
    {
        internal static iEngineBenchmark create(nint nativePointer, bool attach)
        {
            // The virtual table is read from the native pointer before construction, so the base
            // class receives both.
            return new iEngineBenchmark_proxy(nativePointer, readVirtualTable(nativePointer, 0), attach);
        }

        /// <summary>
        /// Private, so instances come only from create.
        /// </summary>
        iEngineBenchmark_proxy(nint nativePointer, nint[] vtbl, bool attach)
            : base(nativePointer, vtbl, attach, EngineBenchmarkMarshal.s_iid)
        {
        }
    }
}
