/*
 * Declares engine setting enums and the stdcall delegate shapes used to call the native engine
 * factory through raw pointers. It also declares the callback delegates that native code calls,
 * compile-time build switches, and the plain C# interfaces for timed transcript segments and their
 * destination. Each factory delegate takes the native object pointer first and returns an int
 * status. Results come back through out parameters or through a callback paired with a context
 * pointer.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using EngineCommon.Options;
using EngineCommon.GpuSetup;
using EngineCommon.Licensing;

namespace EngineCommon
{
    /// <summary>
    /// Balanced is zero, so a default or zero-filled value means Balanced even though Overdrive is
    /// declared first; Description supplies the display text.
    /// </summary>
    public enum PerformanceMode : byte
    {
        [Description("Overdrive")]
        Overdrive = 1,

        [Description("Balanced")]
        Balanced = 0,

        [Description("Power saver")]
        PowerSaver = 2,
    }

    public enum BuiltinLogDestination : byte
    {
        None=0,
        Console=1,
        Local=2,
        TextFile=3,
        TextFileWithProfiler=4,
    }

    /// <summary>
    /// Each flag is its own bit, bits 0 through 11, so several log categories can be enabled at
    /// once by or-ing them together.
    /// </summary>
    [Flags]
    public enum eDebugLoggingFlags : ushort
    {
        None = 0,
        Segments = (1 << 0),
        SeekAndDecode = (1 << 1),
        DecodedTokens = (1 << 2),
        SegmentTokens = (1 << 3),
        PromptTokens = (1 << 4),
        BeamCandidates = (1 << 5),
        DecodedLiveTokens = (1 << 6),
        LiveTokensMerging = (1 << 7),
        PromptAndResults = (1 << 8),
        BeamCandidatesSummary = (1 << 9),
        ProfilerSummary = (1 << 10),
        TokenTimes = (1 << 11),
    }

    internal static class iEngineFactory_native
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int checkLicense(IntPtr pThis, out LicenseType _RetVal);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int getModelType(IntPtr pThis, out eModelType _RetVal, [MarshalAs(UnmanagedType.LPWStr)] string pathCgml);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int loadWhisper(IntPtr pThis, out IntPtr _RetVal, in ModelOptions options);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int loadVoxtral(IntPtr pThis, out IntPtr _RetVal, in Voxtral.VoxtralModelOptions options);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int createBenchmark(IntPtr pThis, out IntPtr _RetVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int lookupConfig(IntPtr pThis, out ModelConfigEntry _RetVal, in ModelConfigAdapter gpu, [MarshalAs(UnmanagedType.LPWStr)] string model);
        /// <summary>
        /// Unlike lookupConfig, which returns one entry through an out parameter, this delivers
        /// results through the pfn callback, with pv as an opaque pointer alongside it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int lookupModelConfig(IntPtr pThis, in ModelConfigAdapter gpu, [MarshalAs(UnmanagedType.LPWStr)] string model, pfnConfigEntries pfn, IntPtr pv);
        
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int listGraphicAdapters(IntPtr pThis, IntPtr sink);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int userGpuConfigTimestamp(IntPtr pThis, out long _RetVal);
        
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int compressCrashDumps(IntPtr pThis, [MarshalAs(UnmanagedType.FunctionPtr)] pfnCompressedDumps pfn, IntPtr pv);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int backendCapsLookup(IntPtr pThis, in BackendCapsKey key, out BackendCapabilities backendCaps);

        /// <summary>
        /// Same key and result types as backendCapsLookup, but the result parameter comes first.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int backendCapsQuery(nint pThis, out BackendCapabilities _RetVal, in BackendCapsKey key);
        
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int connectToServer(nint pThis, [MarshalAs(UnmanagedType.LPWStr)] string host, nint events, int timeout);

    }

    /// <summary>
    /// The callback gets a status code hr, the packed dumps by reference and a pv pointer for the
    /// caller's context.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int pfnCompressedDumps(int hr, in PackedCrashDumps pcd, nint pv);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int pfnProgressCallback(double val);


    /// <summary>
    /// Being const, any branch on these switches is settled at compile time.
    /// </summary>
    internal static class BuildConfig
    {
        internal const bool enableShaderProfiler = false;
        internal const bool bypassDownloader = false;
    }

    //
    // iTextSegment and iTextDestination are pure C# interfaces, not wrapped with COM light.
    //
    public interface iTextSegment
    {
        TimeSpan start { get; }
        TimeSpan end { get; }

        string segmentText { get; }

        bool isTextEmpty { get; }
    }
    /// <summary>
    /// Receives segments one at a time through addSegment, and is IDisposable, so whoever creates
    /// it disposes it when done.
    /// </summary>
    public interface iTextDestination : IDisposable
    {
        void addSegment(iTextSegment segment);
    }
}
