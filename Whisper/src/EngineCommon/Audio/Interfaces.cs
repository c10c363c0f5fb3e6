/*
 * Declares stdcall delegate signatures for native calls: two capture-device sink methods that take
 * the object pointer first, and pfnAudioTracks, which receives a track array pointer, its count
 * and a context pointer.
 */
using ComLight;
using System;
using System.Runtime.InteropServices;
#pragma warning disable 649
namespace EngineCommon.Audio
{
    internal static class iCaptureDeviceSink_native
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int setItem(IntPtr pThis, int idx, in CaptureDevice dev);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int resize(IntPtr pThis, int count);

    }
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate int pfnAudioTracks(IntPtr tracks, int tracksCount, IntPtr context);
}
