/*
 * Bridges a native game chat session object into managed code. The static helpers map a native
 * pointer to an iGameChatSession_proxy and back, and reject managed implementations. The proxy
 * reads the object's virtual table when it is built. The interface adds no methods of its own, so
 * managed code can only hold the object and dispose of it.
 */
namespace EngineCommon
{
#pragma warning disable IDE0044 // Add readonly modifier
    static class GameChatSessionMarshal
    {
        internal static iGameChatSession? toManaged(System.IntPtr nativePointer, bool attach)
        {
            if (nativePointer==default)
                return null;
            return iGameChatSession_proxy.create(nativePointer, attach);
        }
        internal static System.IntPtr toNative(iGameChatSession? obj, bool addRef)
        {
            if (obj==default)
                return default;
            if (obj is ComLight.RuntimeClass proxy)
            {
                if (addRef)
                    proxy.retainObject();
                return proxy.nativePointer;
            }
            // Only proxies over native objects have a native pointer to give back, so a managed
            // implementation cannot be passed out.
            throw new System.NotSupportedException("EngineCommon.iGameChatSession doesn't support managed to native marshaling direction");
        }
        /// <summary>
        /// Must match the GUID in the ComInterface attribute on iGameChatSession, which the proxy's
        /// base class receives.
        /// </summary>
        internal static readonly System.Guid s_iid = new System.Guid("2804ba8a-3d8e-4fe6-b9db-36b2e97cd230");
    }

    /// <summary>
    /// A running game chat session, implemented natively; disposing it ends the session.
    /// </summary>
    [ComLight.ComInterface("2804ba8a-3d8e-4fe6-b9db-36b2e97cd230", Exports.impl)]
    public interface iGameChatSession : System.IDisposable
    {
    }

    internal sealed class iGameChatSession_proxy : ComLight.RuntimeClass, iGameChatSession
    {
        internal static iGameChatSession create(System.IntPtr nativePointer, bool attach)
        {
            // The function table is read from the native object before the proxy is constructed
            // around it.
            return new iGameChatSession_proxy(nativePointer, readVirtualTable(nativePointer, 0), attach);
        }

        iGameChatSession_proxy(System.IntPtr nativePointer, System.IntPtr[] vtbl, bool attach)
            : base(nativePointer, vtbl, attach, GameChatSessionMarshal.s_iid)
        {
        }
    }
}
