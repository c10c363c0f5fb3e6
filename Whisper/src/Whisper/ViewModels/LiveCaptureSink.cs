/*
 * Connects a live capture session's iCaptureSink callbacks to a bindable segment collection. The
 * cancel flag, GPU load and inference time sit in volatile fields, so a read on any thread sees
 * the latest write. Each update raises a property-change event with cached args. Subclasses call
 * sessionStarting before a capture to clear the flag, the text and the latency, and
 * sessionCompleted afterwards to reset the load and time displays. stopSession sets the flag that
 * shouldCancel reports to the engine.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using EngineCommon;
using EngineCommon.Progress;
using Whisper.Capture;

namespace Whisper.ViewModels;

public abstract class LiveCaptureSink : LiveSegmentsCollection, iCaptureSink
{
    volatile bool m_cancel;
    volatile float m_gpuUtilisation;
    private readonly iLiveTokensFilter m_filters;

    /// <summary>
    /// These args are allocated once and reused for every notification of their property.
    /// </summary>
    private readonly PropertyChangedEventArgs pceaLatency = new (nameof(latencyInfo));
    private readonly PropertyChangedEventArgs pceaGpuLoad = new (propertyName: nameof(gpuUtilisation));
    private volatile string m_inferenceTime = "n/a";
    private readonly PropertyChangedEventArgs pceaInferenceTime = new (propertyName: nameof(inferenceTime));

    public LiveCaptureSink(iLiveTokensFilter filters, int maxOldSegments = 1<<16) : base(maxOldSegments)
    {
        m_filters = filters;
        latencyInfo = new LatencyInfo();
    }

    /// <summary>
    /// Returns true, the assigned value; the engine stops when it next polls shouldCancel.
    /// </summary>
    public bool stopSession() => m_cancel = true;

    bool iCaptureSink.shouldCancel()
        => m_cancel;

    void iCaptureSink.onNewText(in LiveCapturePointers lcp)
       => onNewText(lcp);  // cast out 'in' to call as value to overloaded method

    void iCaptureSink.onVoiceActivity(ulong bitmap)
    {
    }

    void iCaptureSink.latencyInfo(in Whisper.LatencyInfo info)
    {
        // The engine's struct is copied into a new managed object, because an in parameter cannot
        // be kept.
        latencyInfo = new LatencyInfo(in info);
        raiseChanged(pceaLatency);
    }

    void iCaptureSink.gpuUtilisation(float percentage)
        => setGpuLoad(percentage);

    void iCaptureSink.transcribeTime(long ticks)
        => setInferenceTime(ticks);

    public LatencyInfo latencyInfo { get; private set; }

    protected void sessionStarting()
    {
        // Without this reset, a session that was stopped earlier would cancel the new one on its
        // first poll.
        m_cancel = false;
        clearCaptureText();
        latencyInfo = new LatencyInfo();
        raiseChanged(pceaLatency);
    }

    protected void sessionCompleted()
    {
        setGpuLoad(0);
        setInferenceTime(0);
    }

    public float gpuUtilisation => m_gpuUtilisation;

    private void setGpuLoad(float percentage)
    {
        Interlocked.Exchange(ref m_gpuUtilisation, percentage);
        raiseChanged(pceaGpuLoad);
    }

    public string inferenceTime => m_inferenceTime;

    private void setInferenceTime(long ticks)
    {
        // Zero or negative ticks show "n/a"; otherwise ticks are 100 ns each, so 15,000,000 ticks
        // gives "1.50s".
        string text = ticks > 0
            ? $"{new TimeSpan(ticks).TotalSeconds:F2}s"
            : "n/a";
        Interlocked.Exchange(ref m_inferenceTime, text);
        raiseChanged(pceaInferenceTime);
    }

    iLiveTokensFilter iCaptureSink.liveFilter() => m_filters;
}
