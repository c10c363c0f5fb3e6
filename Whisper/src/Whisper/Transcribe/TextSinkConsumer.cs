/*
 * Adapts native transcription callbacks to a managed iTextSink by marshalling raw pointers to
 * segment and audio-track records into managed objects before forwarding them. It also turns the
 * numeric language id into a string. Progress callbacks reach the sink only when it also
 * implements iTextProgressSink. One segment list is reused and cleared on every onNewText call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using EngineCommon;
using EngineCommon.Audio;
using EngineCommon.Progress;

namespace Whisper.Transcribe;

public sealed class TextSinkConsumer : iTextSinkInterop
{
    private readonly iTextSink sink;
    private readonly iTextProgressSink? progress;
    private readonly List<Segment> segments;

    public TextSinkConsumer(iTextSink sink)
    {
        this.sink = sink;
        // Null when the sink lacks iTextProgressSink, which makes the three progress callbacks
        // below do nothing.
        progress = sink as iTextProgressSink;
        segments = new List<Segment>();
    }

    bool iTextSinkInterop.shouldCancel()
        => sink.shouldCancel();

    /// <summary>
    /// Copies the native records into Segments; the list is reused, so the sink must not keep it.
    /// </summary>
    void iTextSinkInterop.onNewText(nint segments, int segmentsCount)
    {
        this.segments.Clear();
        // Records are contiguous, so record i starts at segments + i * size; with a 24-byte
        // record, the third would start at offset 48.
        int size = Marshal.SizeOf<SegmentInterop>();
        for (int i = 0; i < segmentsCount; i++)
            this.segments.Add(new Segment(Marshal.PtrToStructure<SegmentInterop>(segments + i * size)));
        sink.onNewText(this.segments);
    }

    int iTextSinkInterop.selectAudioTrack(nint tracks, int tracksCount)
    {
        return sink.selectAudioTrack(AudioTrackInterop.createTracks(tracks, tracksCount));
    }

    void iTextSinkInterop.onAudioInfo(in AudioTrackInterop trackInterop, iFileProgress fileProgress)
    {
        sink.onAudioInfo(trackInterop.createTrack(), fileProgress);
    }

    void iTextSinkInterop.onSpokenLanguage(uint id, string name)
    {
        string lang = WhisperUtils.languageId(id);
        sink.onSpokenLanguage(lang, name);
    }

    void iTextSinkInterop.onFileBegin(long duration)
        => progress?.onFileBegin(new(duration));

    void iTextSinkInterop.onWindowBegin(long begin, long end)
        => progress?.onWindowBegin(new(begin), new(end));

    void iTextSinkInterop.onWindowEnd(long end)
        => progress?.onWindowEnd(new(end));
}
