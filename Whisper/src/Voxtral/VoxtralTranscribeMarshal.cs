/*
 * Wraps a native Voxtral transcriber. toManaged builds a proxy that reads three methods from the
 * vtable, and each method passes the native pointer and its arguments to its delegate and throws
 * on a failed HRESULT. toNative goes the other way only for objects that already are proxies.
 */
using System;
using System.Runtime.InteropServices;
using ComLight;

namespace Voxtral
{
    internal sealed class iVoxtralTranscribe_proxy : RuntimeClass, iVoxtralTranscribe, IDisposable
    {
        readonly iVoxtralTranscribe_native.transcribeFile m_transcribeFile;
        readonly iVoxtralTranscribe_native.audioFileInfo m_audioFileInfo;
        readonly iVoxtralTranscribe_native.getPerformanceStats m_getPerformanceStats;

        internal static iVoxtralTranscribe_proxy create(nint nativePointer, bool attach)
        {
            // 3 is the method count, matching slots 3, 4 and 5 read below.
            return new iVoxtralTranscribe_proxy(nativePointer, readVirtualTable(nativePointer, 3), attach);
        }

        iVoxtralTranscribe_proxy(nint nativePointer, nint[] vtbl, bool attach)
            : base(nativePointer, vtbl, attach, VoxtralTranscribeMarshal.s_iid)
        {
            // Slots 3 onwards in the declaration order of iVoxtralTranscribe.
            m_transcribeFile = Marshal.GetDelegateForFunctionPointer<iVoxtralTranscribe_native.transcribeFile>(vtbl[3]);
            m_audioFileInfo = Marshal.GetDelegateForFunctionPointer<iVoxtralTranscribe_native.audioFileInfo>(vtbl[4]);
            m_getPerformanceStats = Marshal.GetDelegateForFunctionPointer<iVoxtralTranscribe_native.getPerformanceStats>(vtbl[5]);
        }

        void iVoxtralTranscribe.transcribeFile(ref VoxtralFileOptions options, iTextSinkInterop2 sink, string path)
        {
            // options goes by ref, so native code can write back into the caller's struct; the
            // sink is lent without an added reference and kept reachable until the call returns.
            ErrorCodes.throwForHR(m_transcribeFile(m_nativePointer, ref options, TextSinkInterop2Marshal.toNative(sink, false), path));
            GC.KeepAlive(sink);
        }

        long iVoxtralTranscribe.audioFileInfo(string path, EngineCommon.Audio.pfnAudioTracks pfn, IntPtr pv)
        {
            // Track details arrive through pfn with the context pv; KeepAlive stops the delegate
            // from being collected while native code may still call it during the call.
            ErrorCodes.throwForHR(m_audioFileInfo(m_nativePointer, out long _RetVal, path, pfn, pv));
            GC.KeepAlive(pfn);
            return _RetVal;
        }

        EngineCommon.Stats.iPerformanceStats iVoxtralTranscribe.getPerformanceStats()
        {
            ErrorCodes.throwForHR(m_getPerformanceStats(m_nativePointer, out IntPtr _RetVal));
            // attach true: the proxy takes over the reference the native call returned.
            return EngineCommon.Stats.PerformanceStatsMarshal.toManaged(_RetVal, true);
        }
    }

    internal static class VoxtralTranscribeMarshal
    {
        /// <summary>
        /// Wraps a native pointer in a proxy; a null pointer gives null rather than a proxy.
        /// </summary>
        internal static iVoxtralTranscribe toManaged(nint nativePointer, bool attach)
        {
            if (nativePointer == 0)
            {
                return null;
            }
            return iVoxtralTranscribe_proxy.create(nativePointer, attach);
        }

        internal static nint toNative(iVoxtralTranscribe obj, bool addRef)
        {
            if (obj == null)
            {
                return 0;
            }
            // Only objects that already wrap a native pointer can go back to native code; a purely
            // managed implementation throws.
            if (obj is RuntimeClass r)
            {
                // With addRef, the caller gets its own reference on top of the one the proxy
                // holds.
                if (addRef)
                    r.retainObject();
                return r.nativePointer;
            }
            throw new NotSupportedException("Voxtral.iVoxtralTranscribe doesn't support managed to native marshaling direction");
        }
        /// <summary>
        /// Must equal the native interface id, since RuntimeClass receives it with every proxy.
        /// </summary>
        internal static readonly Guid s_iid = new Guid(0x1091f530, 0x26d6, 0x474c, 0xa4, 0x65, 0x29, 0xa5, 0xb7, 0xf0, 0x7f, 0xbf);
    }
}
