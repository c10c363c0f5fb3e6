/*
 * Wraps a managed iCaptureSink in an object implementing iCaptureSinkInterop, so that calls
 * arriving with a raw pointer and a byte count become spans and are forwarded to the sink. Each
 * interop method delegates directly, and the adapter holds no state besides the wrapped sink.
 */
using System;
using System.Numerics;
using EngineCommon;
using System.Runtime.CompilerServices;

namespace Voxtral
{
    public static class CaptureSinkAdapter
    {
        public static iCaptureSinkInterop interopSink(this iCaptureSink sink)
        {
            return new Impl(sink);
        }

        sealed unsafe class Impl : iCaptureSinkInterop
        {
            private readonly iCaptureSink sink;

            public Impl(iCaptureSink sink)
            {
                this.sink = sink;
            }

            bool iCaptureSinkInterop.shouldCancel()
            {
                return this.sink.shouldCancel;
            }

            unsafe void iCaptureSinkInterop.word(nint rsi, int cb, in WordMetadata meta)
            {
                // The span points straight at the caller's bytes and is not a copy. The checked
                // conversion makes a negative pointer throw OverflowException instead of wrapping
                // around.
                var s = new ReadOnlySpan<byte>((void*)checked((nuint)rsi), cb);
                sink.word(s, in meta);
            }

            unsafe void iCaptureSinkInterop.textToken(nint rsi, int cb, float prob, bool validUtf8)
            {
                var s = new ReadOnlySpan<byte>((void*)checked((nuint)rsi), cb);
                sink.textToken(s, prob, validUtf8);
            }

            void iCaptureSinkInterop.onVoiceActivity(ulong bitmap)
            {
                sink.onVoiceActivity(bitmap);
            }

            void iCaptureSinkInterop.performanceInfo(in LiveSessionPerf lsp)
            {
                sink.performanceInfo(in lsp);
            }
        }
    }
}
