/*
 * Generic base for view models that receive transcription output. Each batch of segments is
 * converted to items of T by createItem and handed to addNewSegments under syncRoot. Language and
 * audio-track notifications are stored as properties and announced only when a handler is
 * attached. Subclasses can pick the audio track (index 0 by default), supply cancellation through
 * cancelToken and receive file progress through setFileProgress.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using EngineCommon.Audio;
using EngineCommon.Progress;

namespace Whisper.ViewModels;

public abstract class TextSinkBase<T> : TextSinkProgress, iTextSink where T : class
{
    public LanguageItem spokenLanguage { get; private set; }
    public iAudioTrack audioTrack { get; private set; }

    protected abstract T createItem(in Segment segment);
    protected abstract void addNewSegments(IReadOnlyList<T> newSegments);

    void iTextSink.onAudioInfo(iAudioTrack track, iFileProgress fileProgress)
    {
        audioTrack = track;
        if (propertyChangedHandler != null)
        {
            notifyChanged(new PropertyChangedEventArgs(nameof(audioTrack)));
        }
        setFileProgress(fileProgress);
    }

    void iTextSink.onSpokenLanguage(string id, string name)
    {
        spokenLanguage = new LanguageItem(id, name);
        if (propertyChangedHandler != null)
        {
            notifyChanged(new PropertyChangedEventArgs(nameof(spokenLanguage)));
        }
    }

    protected virtual CancellationToken cancelToken => CancellationToken.None;

    bool iTextSink.shouldCancel()
        => cancelToken.IsCancellationRequested;

    public ObservableCollection<T> segments { get; } = new();
    /// <summary>
    /// Reused buffer for one batch; it is cleared on the next call, so addNewSegments must copy
    /// items out rather than keep the list.
    /// </summary>
    private readonly List<T> newSegments = new ();

    void iTextSink.onNewText(IReadOnlyList<Segment> segments)
    {
        newSegments.Clear();
        foreach (var segment in segments)
        {
            newSegments.Add(createItem(in segment));
        }
        // Only the hand-over is locked; createItem runs outside the lock.
        lock (syncRoot)
        {
            addNewSegments(newSegments);
        }
    }

    protected void addSegments(IReadOnlyList<T> newSegments)
    {
        foreach (T item in newSegments)
        {
            segments.Add(item);
        }
    }

    int iTextSink.selectAudioTrack(iAudioTrack[] tracks)
        => selectAudioTrack(tracks);

    protected virtual int selectAudioTrack(iAudioTrack[] tracks) => 0;

    protected virtual void setFileProgress(iFileProgress fileProgress)
    {
    }
}
