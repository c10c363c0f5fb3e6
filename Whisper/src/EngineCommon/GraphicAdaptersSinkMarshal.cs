/*
 * Lets native code call a managed iGraphicAdaptersSink. toNative wraps the managed object in a
 * one-way native wrapper built from the delegates below, and a non-null native pointer can never
 * be turned back into a managed sink. Each delegate forwards to the managed object and turns
 * exceptions into HRESULTs, so exceptions do not cross into native code.
 */
using System.Runtime.InteropServices;

namespace EngineCommon
{
#pragma warning disable IDE0044 // Add readonly modifier
    static class GraphicAdaptersSinkMarshal
    {
        /// <summary>
        /// Builds one delegate per interface method, each closing over the managed sink; the first
        /// parameter, the native object pointer, is ignored because obj is already captured.
        /// </summary>
        private static System.Delegate[] managedDelegates(iGraphicAdaptersSink obj)
        {
            iGraphicAdaptersSink_native.resize onResize = (System.IntPtr _, int count) =>
            {
                try
                {
                    obj.resize(count);
                    return 0;
                }
                catch (System.Exception ex)
                {
                    // Success returns 0, and a thrown exception is reported as its HResult.
                    return ex.HResult;
                }
            };
            iGraphicAdaptersSink_native.setItem onSetItem = (System.IntPtr _, int idx, in AdapterDesc desc) =>
            {
                try
                {
                    obj.setItem(idx, in desc);
                    return 0;
                }
                catch (System.Exception ex)
                {
                    return ex.HResult;
                }
            };
            return [onResize, onSetItem];
        }
        internal static iGraphicAdaptersSink? toManaged(System.IntPtr nativePointer, bool attach)
        {
            if (nativePointer==default)
                return null;
            throw new System.NotSupportedException("EngineCommon.iGraphicAdaptersSink doesn't support native to managed marshaling direction");
        }
        internal static readonly System.Guid s_iid = new System.Guid("d85d70b3-4def-4bfb-9d3e-7e1b58500240");
        /// <summary>
        /// Cached delegate, so toNative does not allocate a new Func on each call.
        /// </summary>
        private static readonly System.Func<iGraphicAdaptersSink, System.Delegate[]> s_factory = managedDelegates;
        internal static System.IntPtr toNative(iGraphicAdaptersSink? obj, bool addRef)
        {
            return ComLight.ManagedWrapper.wrapManagedOneWay(obj, addRef, s_factory, in s_iid);
        }
    }
}
