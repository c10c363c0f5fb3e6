/*
 * Declares the engine factory COM interface and the proxy that calls it through the native vtable.
 * The proxy reads thirteen function pointers after the three IUnknown slots and turns each into a
 * delegate once in the constructor. Each interface method then passes the native this pointer plus
 * its arguments to the matching delegate. Failed HRESULTs become exceptions, except in
 * compressCrashDumps, which returns the code, and backendCapsLookup, which maps it to a bool.
 * Returned interface pointers are wrapped in proxies that take over the reference, while sinks are
 * lent for the call only.
 */
using System;
using System.Runtime.InteropServices;
using ComLight;
using EngineCommon.GpuSetup;
using EngineCommon.Licensing;
using EngineCommon.Options;

namespace EngineCommon
{
    /// <summary>
    /// The engine's root object, implemented natively: licence, model loading, GPU configuration,
    /// crash dumps and the account server connection.
    /// </summary>
    [ComInterface("c57bbabc-f8dd-42c9-89b7-ba9ed939bf17", Exports.impl)]
    public interface iEngineFactory : IDisposable
    {
        /// <summary>
        /// RetValIndex(0) makes the managed return value the native method's first argument after
        /// this, as the proxy calls below show.
        /// </summary>
        [RetValIndex(0)]
        LicenseType checkLicense();
        [RetValIndex(0)]
        eModelType getModelType(string pathCgml);
        [RetValIndex(0)]
        Whisper.iWhisperTranscribe loadWhisper(in ModelOptions options);
        [RetValIndex(0)]
        Voxtral.iVoxtralTranscribe loadVoxtral(in Voxtral.VoxtralModelOptions options);
        [RetValIndex(0)]
        Benchmark.iEngineBenchmark createBenchmark();
        [RetValIndex(0)]
        ModelConfigEntry lookupConfig(in ModelConfigAdapter gpu, string model);
        /// <summary>
        /// Delivers its entries through pfn with the context pv rather than through a return value.
        /// </summary>
        void lookupModelConfig(in ModelConfigAdapter gpu, string model, pfnConfigEntries pfn, IntPtr pv);
        void listGraphicAdapters(iGraphicAdaptersSink sink);
        [RetValIndex(0)]
        long userGpuConfigTimestamp();
        /// <summary>
        /// Returns the HRESULT of the start instead of throwing; the result arrives through pfn.
        /// </summary>
        int compressCrashDumps(pfnCompressedDumps pfn, IntPtr pv);
        /// <summary>
        /// True for S_OK, false for S_FALSE.
        /// </summary>
        bool backendCapsLookup(in BackendCapsKey key, out BackendCapabilities backendCaps);
        [RetValIndex(0)]
        BackendCapabilities backendCapsQuery(in BackendCapsKey key);
        /// <summary>
        /// events is passed through as a raw pointer; the proxy neither reads nor keeps it.
        /// </summary>
        void connectToServer(string host, IntPtr events, int timeout);
    }

    /// <summary>
    /// Every call clears the engine's last error first, so a failure throws with its own message.
    /// </summary>
    internal sealed class iEngineFactory_proxy : RuntimeClass, iEngineFactory, IDisposable
    {
        /// <summary>
        /// One delegate per native method, built once in the constructor from the vtable and reused
        /// by every call.
        /// </summary>
        readonly iEngineFactory_native.checkLicense m_checkLicense;
        readonly iEngineFactory_native.getModelType m_getModelType;
        readonly iEngineFactory_native.loadWhisper m_loadWhisper;
        readonly iEngineFactory_native.loadVoxtral m_loadVoxtral;
        readonly iEngineFactory_native.createBenchmark m_createBenchmark;
        readonly iEngineFactory_native.lookupConfig m_lookupConfig;
        readonly iEngineFactory_native.lookupModelConfig m_lookupModelConfig;
        readonly iEngineFactory_native.listGraphicAdapters m_listGraphicAdapters;
        readonly iEngineFactory_native.userGpuConfigTimestamp m_userGpuConfigTimestamp;
        readonly iEngineFactory_native.compressCrashDumps m_compressCrashDumps;
        readonly iEngineFactory_native.backendCapsLookup m_backendCapsLookup;
        readonly iEngineFactory_native.backendCapsQuery m_backendCapsQuery;
        readonly iEngineFactory_native.connectToServer m_connectToServer;

        /// <summary>
        /// The count 13 must equal the number of methods, and the slot indices below must follow
        /// the native vtable; a mismatch calls the wrong function.
        /// </summary>
        internal static iEngineFactory create(IntPtr nativePointer, bool attach)
        {
            return new iEngineFactory_proxy(nativePointer, readVirtualTable(nativePointer, 13), attach);
        }

        /// <summary>
        /// The vtbl array and attach go to RuntimeClass together with the interface id.
        /// </summary>
        iEngineFactory_proxy(IntPtr nativePointer, IntPtr[] vtbl, bool attach)
            : base(nativePointer, vtbl, attach, EngineFactoryMarshal.s_iid)
        {
            // Slots 3 to 15, in the order of iEngineFactory_native.
            m_checkLicense = Marshal.GetDelegateForFunctionPointer<iEngineFactory_native.checkLicense>(vtbl[3]);
            m_getModelType = Marshal.GetDelegateForFunctionPointer<iEngineFactory_native.getModelType>(vtbl[4]);
            m_loadWhisper = Marshal.GetDelegateForFunctionPointer<iEngineFactory_native.loadWhisper>(vtbl[5]);
            m_loadVoxtral = Marshal.GetDelegateForFunctionPointer<iEngineFactory_native.loadVoxtral>(vtbl[6]);
            m_createBenchmark = Marshal.GetDelegateForFunctionPointer<iEngineFactory_native.createBenchmark>(vtbl[7]);
            m_lookupConfig = Marshal.GetDelegateForFunctionPointer<iEngineFactory_native.lookupConfig>(vtbl[8]);
            m_lookupModelConfig = Marshal.GetDelegateForFunctionPointer<iEngineFactory_native.lookupModelConfig>(vtbl[9]);
            m_listGraphicAdapters = Marshal.GetDelegateForFunctionPointer<iEngineFactory_native.listGraphicAdapters>(vtbl[10]);
            m_userGpuConfigTimestamp = Marshal.GetDelegateForFunctionPointer<iEngineFactory_native.userGpuConfigTimestamp>(vtbl[11]);
            m_compressCrashDumps = Marshal.GetDelegateForFunctionPointer<iEngineFactory_native.compressCrashDumps>(vtbl[12]);
            m_backendCapsLookup = Marshal.GetDelegateForFunctionPointer<iEngineFactory_native.backendCapsLookup>(vtbl[13]);
            m_backendCapsQuery = Marshal.GetDelegateForFunctionPointer<iEngineFactory_native.backendCapsQuery>(vtbl[14]);
            m_connectToServer = Marshal.GetDelegateForFunctionPointer<iEngineFactory_native.connectToServer>(vtbl[15]);
        }

        LicenseType iEngineFactory.checkLicense()
        {
            AotConventions.prologue();
            // The out value is read only after throwForHR has passed, so a failed call never
            // returns a half-written result.
            AotConventions.throwForHR(m_checkLicense(m_nativePointer, out var result));
            return result;
        }

        eModelType iEngineFactory.getModelType(string pathCgml)
        {
            AotConventions.prologue();
            // The returned eModelType is what ModelConfigVM uses to choose between the Whisper and
            // Voxtral loaders.
            AotConventions.throwForHR(m_getModelType(m_nativePointer, out var result, pathCgml));
            return result;
        }

        Whisper.iWhisperTranscribe iEngineFactory.loadWhisper(in ModelOptions options)
        {
            AotConventions.prologue();
            AotConventions.throwForHR(m_loadWhisper(m_nativePointer, out var result, in options));
            // attach true makes the proxy take over the reference the native call returned, so
            // none is added here; a null pointer gives a null engine.
            return Whisper.WhisperTranscribeMarshal.toManaged(result, true);
        }

        Voxtral.iVoxtralTranscribe iEngineFactory.loadVoxtral(in Voxtral.VoxtralModelOptions options)
        {
            AotConventions.prologue();
            AotConventions.throwForHR(m_loadVoxtral(m_nativePointer, out var result, in options));
            return Voxtral.VoxtralTranscribeMarshal.toManaged(result, true);
        }

        Benchmark.iEngineBenchmark iEngineFactory.createBenchmark()
        {
            AotConventions.prologue();
            AotConventions.throwForHR(m_createBenchmark(m_nativePointer, out var result));
            // Same ownership rule as loadWhisper, applied to the benchmark object.
            return Benchmark.EngineBenchmarkMarshal.toManaged(result, true);
        }

        ModelConfigEntry iEngineFactory.lookupConfig(in ModelConfigAdapter gpu, string model)
        {
            AotConventions.prologue();
            // Returns a single entry, while lookupModelConfig reports entries through a callback.
            AotConventions.throwForHR(m_lookupConfig(m_nativePointer, out var result, in gpu, model));
            return result;
        }

        void iEngineFactory.lookupModelConfig(in ModelConfigAdapter gpu, string model, pfnConfigEntries pfn, IntPtr pv)
        {
            AotConventions.prologue();
            AotConventions.throwForHR(m_lookupModelConfig(m_nativePointer, in gpu, model, pfn, pv));
        }

        void iEngineFactory.listGraphicAdapters(iGraphicAdaptersSink sink)
        {
            AotConventions.prologue();
            // The sink is converted without an added reference, and GC.KeepAlive keeps it
            // reachable until the native enumeration has returned.
            AotConventions.throwForHR(m_listGraphicAdapters(m_nativePointer, GraphicAdaptersSinkMarshal.toNative(sink, false)));
            GC.KeepAlive(sink);
        }

        long iEngineFactory.userGpuConfigTimestamp()
        {
            AotConventions.prologue();
            AotConventions.throwForHR(m_userGpuConfigTimestamp(m_nativePointer, out var result));
            return result;
        }

        int iEngineFactory.compressCrashDumps(pfnCompressedDumps pfn, IntPtr pv)
        {
            AotConventions.prologue();
            // There is no throwForHR here; the caller decides what each code means.
            return m_compressCrashDumps(m_nativePointer, pfn, pv);
        }

        bool iEngineFactory.backendCapsLookup(in BackendCapsKey key, out BackendCapabilities backendCaps)
        {
            AotConventions.prologue();
            // backendCaps is written directly by native code through the out reference.
            return AotConventions.throwAndReturnBool(m_backendCapsLookup(m_nativePointer, in key, out backendCaps));
        }

        BackendCapabilities iEngineFactory.backendCapsQuery(in BackendCapsKey key)
        {
            AotConventions.prologue();
            AotConventions.throwForHR(m_backendCapsQuery(m_nativePointer, out var result, in key));
            return result;
        }

        void iEngineFactory.connectToServer(string host, IntPtr events, int timeout)
        {
            AotConventions.prologue();
            AotConventions.throwForHR(m_connectToServer(m_nativePointer, host, events, timeout));
        }
    }
}
