/*
 * Colours and a natively implemented progress object that renders a bitmap into a buffer given by
 * pointer, length and stride, and reports an update sequence number.
 */
using ComLight;
using System;
using System.Runtime.InteropServices;
using Voxtral;
#pragma warning disable 649
namespace EngineCommon.Progress
{
    /// <summary>
    /// Seven uint colours in declaration order; the struct reaches native code by reference, so its
    /// default sequential layout must match what the native side reads.
    /// </summary>
    public struct ProgressBitmapColours
    {
        public uint voiceZero;
        public uint voiceMax;

        public uint completedVoiceZero;
        public uint completedVoiceMax;

        public uint tokenZeroProb;
        public uint tokenMaxProb;

        public uint currentWindowBackground;
    }
    [ComInterface("75e93cbd-2e28-49dd-866b-5e7cdea5f449", Exports.impl)]
    public unsafe interface iFileProgress : IDisposable
    {
        void renderBitmap(IntPtr rdi, int length, int stride, in ProgressBitmapColours colours);
        int getUpdateSequence();
    }
    internal static class iFileProgress_native
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int renderBitmap(IntPtr pThis, IntPtr rdi, int length, int stride, in ProgressBitmapColours colours);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public unsafe delegate int getUpdateSequence(IntPtr pThis);
    }
}
