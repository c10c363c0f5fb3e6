/*
 * Adapts a managed iTextSink to iTextSinkInterop2 before it reaches the sink. UTF-8 text arriving
 * as a pointer and byte count becomes a span, long tick counts become TimeSpan values, and audio
 * track descriptors are turned into track objects through AudioTrackInterop. Cancellation and
 * callback flags are read from the sink's properties each time they are queried.
 */
using System;
using System.Numerics;
using EngineCommon;
using EngineCommon.Audio;
using EngineCommon.Progress;

namespace Voxtral
{
    public static class TextSinkAdapter
    {
        public static iTextSinkInterop2 interopSink(this iTextSink sink)
        {
            return new Impl(sink);
        }

        sealed unsafe class Impl : iTextSinkInterop2
        {
            private readonly iTextSink sink;

            public Impl(iTextSink sink)
            {
                this.sink = sink;
            }

            bool iTextSinkInterop2.shouldCancel()
            {
                return this.sink.shouldCancel;
            }

            TextCallbackFlags iTextSinkInterop2.getCallbackFlags()
            {
                return this.sink.callbackFlags;
            }

            unsafe void iTextSinkInterop2.word(uint sn, nint rsi, int cb, in WordMetadata meta)
            {
                // Built the same way as for text tokens: the native bytes are not copied, and
                // checked turns a negative pointer into an OverflowException.
                var s = new ReadOnlySpan<byte>((void*)checked((nuint)rsi), cb);
                sink.word(sn, s, in meta);
            }

            void iTextSinkInterop2.segmentEdge(bool begin, long timestamp)
            {
                // TimeSpan(long) treats its argument as 100 ns ticks, so a timestamp of 10,000,000
                // arrives at the sink as one second.
                sink.segmentEdge(begin, new TimeSpan(timestamp));
            }

            unsafe void iTextSinkInterop2.textToken(uint sn, nint rsi, int cb, float prob, bool validUtf8)
            {
                var s = new ReadOnlySpan<byte>((void*)checked((nuint)rsi), cb);
                sink.textToken(sn, s, prob, validUtf8);
            }

            void iTextSinkInterop2.specialToken(uint sn, SpecialToken known, float prob, ushort raw)
            {
                sink.specialToken(sn, known, prob, raw);
            }

            void iTextSinkInterop2.onAudioInfo(in AudioTrackInterop audioTrack, iFileProgress fileProgress)
            {
                sink.onAudioInfo(audioTrack.createTrack(), fileProgress);
            }

            int iTextSinkInterop2.selectAudioTrack(nint tracks, int tracksCount)
            {
                // The tracks pointer and count are first converted into a managed collection, and
                // the sink's int result goes back to the caller unchanged.
                return sink.selectAudioTrack(AudioTrackInterop.createTracks(tracks, tracksCount));
            }

            void iTextSinkInterop2.onFileBegin(long duration)
            {
                sink.onFileBegin(new TimeSpan(duration));
            }

            void iTextSinkInterop2.progressAudio(long completed)
            {
                sink.progressAudio(new TimeSpan(completed));
            }

            void iTextSinkInterop2.progressLanguage(long completed)
            {
                sink.progressLanguage(new TimeSpan(completed));
            }
        }
    }
}
