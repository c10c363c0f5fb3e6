/*
 * Connects the engine's memory statistics to managed code. PerformanceStatsMarshal turns a native
 * pointer into an iPerformanceStats_proxy and back, while PerformanceStatsListenerMarshal only
 * wraps a managed listener for native use, exposing a single statsUpdated callback. The proxy
 * reads two function pointers from the native vtable at construction, turns them into delegates,
 * and every call passes its native pointer first and checks the returned HRESULT. setListener ties
 * the two together by wrapping the managed listener with the listener marshaler and handing that
 * pointer to the native method.
 */
using ComLight;
using System;
using System.Runtime.InteropServices;

namespace EngineCommon.Stats
{
    internal static class PerformanceStatsMarshal
    {
        /// <summary>
        /// Interface ID the proxy constructor passes to its RuntimeClass base.
        /// </summary>
        internal static readonly Guid s_iid = new Guid(0xea1741ba, 0xe871, 0x4988, 0xbf, 0xfc, 0xee, 0x62, 0x00, 0x03, 0xd2, 0xc0);

        internal static iPerformanceStats toManaged(nint nativePointer, bool attach)
        {
            if (nativePointer == IntPtr.Zero)
            {
                return null;
            }
            else
            {
                // attach is forwarded so the proxy takes over the native pointer on the caller's
                // terms.
                return iPerformanceStats_proxy.create(nativePointer, attach);
            }
        }

        internal static nint toNative(iPerformanceStats obj, bool addRef)
        {
            if (obj == null)
            {
                return IntPtr.Zero;
            }
            else
            {
                // Only a proxy holds a native pointer to return; any other implementation cannot
                // be handed to native code.
                if (obj is RuntimeClass wrapped)
                {
                    if (addRef)
                        wrapped.retainObject();
                    return wrapped.nativePointer;
                }
                else
                {
                    throw new NotSupportedException("EngineCommon.Stats.iPerformanceStats doesn't support managed to native marshaling direction");
                }
            }
        }
    }

    internal static class PerformanceStatsListenerMarshal
    {
        /// <summary>
        /// Interface ID used when the listener is wrapped for native code.
        /// </summary>
        internal static readonly Guid s_iid = new Guid(0x74f077e7, 0xc31a, 0x407f, 0x9f, 0x71, 0xc4, 0xcf, 0xc0, 0xf9, 0xb4, 0xdb);
        /// <summary>
        /// Cached once so each wrap reuses the same factory delegate.
        /// </summary>
        static readonly Func<iPerformanceStatsListener, Delegate[]> s_factory = managedDelegates;

        /// <summary>
        /// Exceptions become HRESULTs so they never cross into native code.
        /// </summary>
        static Delegate[] managedDelegates(iPerformanceStatsListener obj)
        {
            // pThis is ignored; the lambda closes over obj, and any exception from the listener
            // becomes the return code.
            iPerformanceStatsListener_native.statsUpdated onStatsUpdated = (nint pThis, in MemoryStats stats) =>
            {
                try
                {
                    obj.statsUpdated(in stats);
                    return 0;
                }
                catch (Exception ex)
                {
                    return ex.HResult;
                }
            };
            // One entry because the listener interface has a single method beyond the base ones.
            return [onStatsUpdated];
        }

        /// <summary>
        /// attach has no effect because no proxy is built.
        /// </summary>
        internal static iPerformanceStatsListener toManaged(nint nativePointer, bool attach)
        {
            if (nativePointer == IntPtr.Zero)
            {
                return null;
            }
            else
            {
                throw new NotSupportedException("EngineCommon.Stats.iPerformanceStatsListener doesn't support native to managed marshaling direction");
            }
        }

        internal static nint toNative(iPerformanceStatsListener obj, bool addRef)
        {
            return ManagedWrapper.wrapManagedOneWay(obj, addRef, s_factory, in s_iid);
        }
    }

    internal sealed class iPerformanceStats_proxy : ComLight.RuntimeClass, iPerformanceStats, IDisposable
    {
        /// <summary>
        /// Both delegates are built once in the constructor, so a call does not look up the
        /// function pointer again.
        /// </summary>
        readonly iPerformanceStats_native.getMemoryStats m_getMemoryStats;
        readonly iPerformanceStats_native.setListener m_setListener;

        /// <summary>
        /// The 2 matches the two interface methods turned into delegates in the constructor.
        /// </summary>
        internal static iPerformanceStats_proxy create(nint nativePointer, bool attach)
        {
            // Reads the interface methods past the three base methods, which is why the delegates
            // come from slots 3 and 4.
            return new iPerformanceStats_proxy(nativePointer, readVirtualTable(nativePointer, 2), attach);
        }

        /// <summary>
        /// The base class receives the pointer, the table, attach and the interface ID.
        /// </summary>
        iPerformanceStats_proxy(nint nativePointer, nint[] vtbl, bool attach)
            : base(nativePointer, vtbl, attach, PerformanceStatsMarshal.s_iid)
        {
            m_getMemoryStats = Marshal.GetDelegateForFunctionPointer<iPerformanceStats_native.getMemoryStats>(vtbl[3]);
            m_setListener = Marshal.GetDelegateForFunctionPointer<iPerformanceStats_native.setListener>(vtbl[4]);
        }

        EngineCommon.Stats.MemoryStats EngineCommon.Stats.iPerformanceStats.getMemoryStats()
        {
            // A failing HRESULT is thrown as an exception before the result is used.
            ComLight.ErrorCodes.throwForHR(m_getMemoryStats(m_nativePointer, out var _RetVal));
            // _RetVal is returned only after throwForHR has passed, so a failed native call never
            // yields uninitialised stats.
            return _RetVal;
        }

        void EngineCommon.Stats.iPerformanceStats.setListener(EngineCommon.Stats.iPerformanceStatsListener listener)
        {
            // Wrapped without AddRef; KeepAlive keeps the listener reachable until the native call
            // returns.
            ComLight.ErrorCodes.throwForHR(m_setListener(m_nativePointer, EngineCommon.Stats.PerformanceStatsListenerMarshal.toNative(listener, false)));
            GC.KeepAlive(listener);
        }
    }
}
