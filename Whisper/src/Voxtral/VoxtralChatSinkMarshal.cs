/*
 * Marshals a managed iVoxtralChatSink out to native code through ComLight. toNative wraps the
 * object one way, using the three delegates built by managedDelegates. Each delegate calls the
 * matching sink method and returns 0 on success; any exception is turned into its HResult instead
 * of crossing into native code. The opposite direction accepts only a null pointer, which maps to
 * null, and throws NotSupportedException for anything else.
 */
using System;
using ComLight;

namespace Voxtral
{
    internal static class VoxtralChatSinkMarshal
    {
        static Delegate[] managedDelegates(iVoxtralChatSink obj)
        {
            // The leading nint is ignored, because each delegate captures obj directly.
            iVoxtralChatSink_native.stateChanged stateChanged_deleg =
                (nint _, global::EngineCommon.eGameChatState newState, string why) =>
                {
                    try
                    {
                        obj.stateChanged(newState, why);
                        return 0;
                    }
                    catch (Exception e)
                    {
                        return e.HResult;
                    }
                };
            iVoxtralChatSink_native.onNewText onNewText_deleg =
                (nint _, in GameChatWindowInterop metadata, string text) =>
                {
                    try
                    {
                        obj.onNewText(in metadata, text);
                        return 0;
                    }
                    catch (Exception e)
                    {
                        return e.HResult;
                    }
                };
            iVoxtralChatSink_native.onNewToken onNewToken_deleg =
                (nint _) =>
                {
                    try
                    {
                        obj.onNewToken();
                        return 0;
                    }
                    catch (Exception e)
                    {
                        return e.HResult;
                    }
                };
            return [stateChanged_deleg, onNewText_deleg, onNewToken_deleg];
        }

        internal static iVoxtralChatSink toManaged(nint nativePointer, bool attach)
        {
            if (nativePointer == 0)
            {
                return null;
            }
            throw new NotSupportedException("Voxtral.iVoxtralChatSink doesn't support native to managed marshaling direction");
        }

        internal static nint toNative(iVoxtralChatSink obj, bool addRef)
        {
            // addRef is passed through to the wrapper unchanged, and s_iid, passed by ref,
            // identifies the interface that the native side sees.
            return ManagedWrapper.wrapManagedOneWay(obj, addRef, s_factory, ref s_iid);
        }
        internal static Guid s_iid = new Guid(0xcd7286a2, 0x4f2f, 0x4c9e, 0xa0, 0x18, 0xbd, 0x50, 0x7a, 0xbb, 0x0c, 0xc2);

        // Avoid constant allocation of s_factory delegate, store it in our readonly field statically:
        private static readonly Func<iVoxtralChatSink, Delegate[]> s_factory = managedDelegates;
    }
}
