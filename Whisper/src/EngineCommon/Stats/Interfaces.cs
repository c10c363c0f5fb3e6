/*
 * Connects native performance statistics to managed code: the native object returns memory
 * statistics on request and sends updates to a managed listener registered through setListener.
 */
using ComLight;
using EngineCommon.Options;
using System;
using System.Runtime.InteropServices;
using Voxtral;
#pragma warning disable 649
namespace EngineCommon.Stats
{
    [ComInterface("ea1741ba-e871-4988-bffc-ee620003d2c0", Exports.impl)]
    public unsafe interface iPerformanceStats : IDisposable
    {
        /// <summary>
        /// RetValIndex(0) turns the return value into the out parameter right after pThis, as
        /// getMemoryStats in the native delegates shows.
        /// </summary>
        [RetValIndex(0)]
        MemoryStats getMemoryStats();
        void setListener(iPerformanceStatsListener listener);
    }
    [ComInterface("74f077e7-c31a-407f-9f71-c4cfc0f9b4db", Exports.callback)]
    public unsafe interface iPerformanceStatsListener
    {
        void statsUpdated(in MemoryStats stats);
    }
    internal static class iPerformanceStats_native
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int getMemoryStats(IntPtr pThis, [Out] out MemoryStats _RetVal);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int setListener(IntPtr pThis, IntPtr listener);
    }
    internal static class iPerformanceStatsListener_native
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int statsUpdated(IntPtr pThis, in MemoryStats stats);
    }
}
