using System;
using ComLight;

namespace Voxtral
{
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
                return r.nativePointer;
            }
            throw new NotSupportedException("Voxtral.iVoxtralTranscribe doesn't support managed to native marshaling direction");
        }
        internal static readonly Guid s_iid = new Guid(0x1091f530, 0x26d6, 0x474c, 0xa4, 0x65, 0x29, 0xa5, 0xb7, 0xf0, 0x7f, 0xbf);
    }
}
