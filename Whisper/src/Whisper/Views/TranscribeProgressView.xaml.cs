/*
 * Draws transcription progress as three star-sized grid columns for completed, pending and
 * remaining work, sized from the `progress` dependency property each time it changes. The static
 * callback passes on only non-null `TranscribeProgress` values for this control type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Whisper.ViewModels;

namespace Whisper.Views;

public partial class TranscribeProgressView : UserControl
{
    public TranscribeProgressView()
    {
        InitializeComponent();
    }

    public TranscribeProgress progress
    {
        get => (TranscribeProgress)GetValue(progressProperty);
        set => SetValue(progressProperty, value);
    }
    
    public static readonly DependencyProperty progressProperty = 
        DependencyProperty.Register("progress", typeof(TranscribeProgress), typeof(TranscribeProgressView),
            new PropertyMetadata(TranscribeProgress.empty, new PropertyChangedCallback(onProgressChanged)));

    static void onProgressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var me = d as TranscribeProgressView;
        if (me is null) return;
        var newProgress = e.NewValue as TranscribeProgress;
        if (newProgress is null) return;
        me.onProgressChanged(newProgress);
    }

    void onProgressChanged(TranscribeProgress newProgress)
    {
        colCompleted.Width = new GridLength(newProgress.completed, GridUnitType.Star);
        //the following computation is redundant but it covers some rare cases where the numbers might be inconsistent
        var pendingWidth = Math.Max(newProgress.pending - newProgress.completed, 0.0); 
        colPending.Width = new GridLength(pendingWidth, GridUnitType.Star);
        var leftWidth = 1.0 - (newProgress.completed + pendingWidth);
        colLeft.Width = new GridLength(leftWidth, GridUnitType.Star);
    }
}
