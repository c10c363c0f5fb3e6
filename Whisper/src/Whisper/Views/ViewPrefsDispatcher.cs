/*
 * Routes view-prefs changes from segment collections to the views registered on each collection,
 * attaching one handler per collection however many views subscribe. Both tables hold weak keys,
 * so the dispatcher does not keep views or collections alive.
 */
using System.Runtime.CompilerServices;
using Whisper.ViewModels;

namespace Whisper.Views;

internal sealed record ViewPrefsDispatcher {
    private sealed class SubscribeCounters {
        public int counter;
    }

    readonly ConditionalWeakTable<iSegmentViewPrefsUpdated, iSegmentsCollection> views = new();
    readonly ConditionalWeakTable<iSegmentsCollection,      SubscribeCounters>   sinks = new();

    void sink_viewPrefsUpdated(iSegmentsCollection sink, SegmentViewPrefs newPrefs) {
        foreach (var view in views.list())
            if (ReferenceEquals(sink, view.Value))
                view.Key.viewPrefsUpdated(sink, newPrefs);
    }

    public void subscribe(iSegmentsCollection sink, iSegmentViewPrefsUpdated item) {
        var counter = sinks.GetOrCreateValue(sink);
        // Only the first subscriber attaches the handler; later ones just raise the count.
        if (counter.counter == 0)
            sink.viewPrefsUpdated += sink_viewPrefsUpdated;
        ++counter.counter;

        views.AddOrUpdate(item, sink);
    }

    public void unsubscribe(iSegmentsCollection sink, iSegmentViewPrefsUpdated item) {
        views.Remove(item);

        if (sinks.TryGetValue(sink, out var counter))
            if (counter.counter > 0) {
                // The last unsubscribe detaches the handler and drops the counter, so a later
                // subscribe attaches it again.
                if (--counter.counter == 0) {
                    sink.viewPrefsUpdated -= sink_viewPrefsUpdated;
                    sinks.Remove(sink);
                }
            } else
                Cgml.Logger.Warning("SegmentPrefsUpdates.unsubscribe called too many times");
        else
            Cgml.Logger.Warning("SegmentPrefsUpdates.unsubscribe called without subscribing first");
    }
}
