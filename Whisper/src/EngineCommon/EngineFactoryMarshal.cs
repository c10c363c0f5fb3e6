/*
 * Converts between native COM-style pointers and the managed iEngineFactory interface as an
 * ICustomMarshaler. Native to managed wraps the pointer in a proxy. Managed to native accepts only
 * objects that are already proxies (ComLight.RuntimeClass) and returns their native pointer; any
 * other object throws NotSupportedException. Null maps to a zero pointer in both directions.
 */
using System.Runtime.InteropServices;

namespace EngineCommon
{
#pragma warning disable IDE0044 // Add readonly modifier
    sealed class EngineFactoryMarshal : ICustomMarshaler
    {
        internal static iEngineFactory? toManaged(System.IntPtr nativePointer, bool attach)
        {
            if (nativePointer==default)
                return null;
            return iEngineFactory_proxy.create(nativePointer, attach);
        }
        internal static System.IntPtr toNative(iEngineFactory? obj, bool addRef)
        {
            if (obj==default)
                return default;
            if (obj is ComLight.RuntimeClass proxy)
            {
                // addRef takes an extra native reference for the receiver; the ICustomMarshaler
                // path passes false, so the receiver shares the proxy's reference.
                if (addRef)
                    proxy.retainObject();
                return proxy.nativePointer;
            }
            throw new System.NotSupportedException("EngineCommon.iEngineFactory doesn't support managed to native marshaling direction");
        }
        internal static readonly System.Guid s_iid = new System.Guid("c57bbabc-f8dd-42c9-89b7-ba9ed939bf17");
        private static readonly ICustomMarshaler s_instance = new EngineFactoryMarshal();

        /// <summary>
        /// Both cleanup hooks are empty because the marshaler allocates nothing of its own to
        /// release.
        /// </summary>
        void ICustomMarshaler.CleanUpManagedData(object? obj)
        {
        }
        void ICustomMarshaler.CleanUpNativeData(System.IntPtr ptr)
        {
        }
        /// <summary>
        /// The native form is one pointer.
        /// </summary>
        int ICustomMarshaler.GetNativeDataSize()
        {
            return Marshal.SizeOf<System.IntPtr>();
        }
        object? ICustomMarshaler.MarshalNativeToManaged(System.IntPtr native)
        {
            return toManaged(native, true);
        }
        System.IntPtr ICustomMarshaler.MarshalManagedToNative(object? obj)
        {
            return toNative(obj as iEngineFactory, false);
        }
        /// <summary>
        /// Called by the interop runtime to get the marshaler; the cookie is ignored and one shared
        /// instance serves every use.
        /// </summary>
        public static ICustomMarshaler GetInstance(string cookie)
        {
            return s_instance;
        }
    }
}
