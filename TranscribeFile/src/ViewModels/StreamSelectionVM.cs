/*
 * Builds the view models for a dialog where the user picks one audio stream for each input file
 * that has several. `create` chooses one of three layouts: one selector for a single file, one
 * shared selector when every file lists the same track descriptions, or a table with one selector
 * per file. The view uses `visSingle` and `visTable` to show one layout. It checks `allSelected`
 * before accepting, then `makeResult` returns one stream index per file, in input order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using EngineCommon.Audio;

namespace TranscribeFile.ViewModels
{
    /// <summary>
    /// Holds one file's choice: a display name, its tracks in source order, and the track the user
    /// picked, which stays null until a pick is made.
    /// </summary>
    public sealed class SelectorVM
    {
        public string name { get; }
        public TrackVM[] tracks { get; }

        public TrackVM? selectedTrack { get; set; }

        internal SelectorVM(in PendingStreamItem item, string? name = null)
        {
            // When no name is passed, the full path of the item is shown.
            this.name = name ?? item.item.path;

            tracks = new TrackVM[item.tracks.Length];
            for (int i = 0; i < tracks.Length; i++)
                tracks[i] = new TrackVM(item.tracks[i]);
        }
    }

    /// <summary>
    /// Its list text is the track description captured at construction, and `stream` is the engine
    /// stream index that the `makeResult` methods return.
    /// </summary>
    public sealed class TrackVM
    {
        private readonly string desc;
        internal readonly int stream;

        public override string ToString() => desc;

        internal TrackVM(iAudioTrack track)
        {
            this.desc = track.ToString();
            this.stream = track.stream;
        }
    }

    public abstract class StreamSelectionVM
    {
        public string windowTitle { get; }
        public string header { get; }

        /// <summary>
        /// An empty list throws. Example: three files that all list "English" and "Commentary" in
        /// any order get the collapsed layout, while two files with different track lists get the
        /// table.
        /// </summary>
        internal static StreamSelectionVM create(IReadOnlyList<PendingStreamItem> items, int totalCount)
        {
            if (items.Count <= 0) throw new ArgumentOutOfRangeException();
            if (items.Count == 1) return new StreamSelectionSingleVM(items[0]);
            if (allStreamsEqual(items)) return new StreamSelectionCollapsedVM(items, totalCount);
            return new StreamSelectionTableVM(items, totalCount);
        }

        private static bool allStreamsEqual(IReadOnlyList<PendingStreamItem> items)
        {
            // `SetEquals` ignores order and duplicates, so tracks "B","A","A" in one file match
            // tracks "A","B" in another, with case ignored.
            var set = new HashSet<string>(trackNames(items[0]), StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i < items.Count; ++i)
            {
                if (!set.SetEquals(trackNames(items[i]))) return false;
            }
            return true;
        }

        internal static string headerText(IReadOnlyList<PendingStreamItem> items, int totalCount)
        {
            // Example: 2 files with several streams out of 5 inputs gives "2 out of 5 files
            // contain multiple audio streams."
            if (items.Count == totalCount) return $"All {totalCount} input files contain multiple audio streams.\nSelect the audio streams to transcribe.";
            return $"{items.Count} out of {totalCount} files contain multiple audio streams.\nSelect the audio streams to transcribe.";
        }

        internal static IEnumerable<string> trackNames(PendingStreamItem psi)
        {
            foreach (iAudioTrack track in psi.tracks)
                yield return track.ToString();
        }

        internal StreamSelectionVM(string windowTitle, string header)
        {
            this.windowTitle = windowTitle;
            this.header = header;
        }

        /// <summary>
        /// Only the table layout overrides this, and it switches the two visibility properties
        /// below.
        /// </summary>
        internal virtual bool isTable => false;
        public Visibility visSingle => isTable ? Visibility.Collapsed : Visibility.Visible;
        public Visibility visTable => isTable ? Visibility.Visible : Visibility.Collapsed;

        public abstract bool allSelected();
        public abstract int[] makeResult();
    }

    internal sealed class StreamSelectionSingleVM : StreamSelectionVM
    {
        public StreamSelectionSingleVM(in PendingStreamItem item) : base("Select Audio Stream", "Select the audio stream to transcribe")
        {
            this.item = new SelectorVM(item, Path.GetFileName(item.item.path));
        }

        public SelectorVM item { get; }

        public override bool allSelected() => item.selectedTrack != null;
        /// <summary>
        /// Call this only after `allSelected` returns true, because it reads the selection without
        /// a null check.
        /// </summary>
        public override int[] makeResult() => new[] { item.selectedTrack!.stream };
    }

    internal sealed class StreamSelectionCollapsedVM : StreamSelectionVM
    {
        public StreamSelectionCollapsedVM(IReadOnlyList<PendingStreamItem> items, int totalCount) : base("Select Audio Streams", headerText(items, totalCount))
        {
            // The selector shows only the first file's tracks, since all files share the same
            // descriptions; `makeResult` maps the chosen description back to each file.
            item = new SelectorVM(items[0]);
            this.sourceItems = items;
        }

        private readonly IReadOnlyList<PendingStreamItem> sourceItems;

        public SelectorVM item { get; }

        public override bool allSelected() => item.selectedTrack != null;

        /// <summary>
        /// For each file it takes the first track whose description equals the chosen one, ignoring
        /// case, and throws if none matches. Example: "Commentary" is stream 2 in the first file
        /// and stream 3 in the second, so the result is [2, 3].
        /// </summary>
        public override int[] makeResult()
        {
            string audioDesc = item.selectedTrack!.ToString();
            int[] streams = new int[sourceItems.Count];
            for (int i = 0; i < streams.Length; i++)
            {
                int stream = -1;
                foreach (iAudioTrack track in sourceItems[i].tracks)
                {
                    string desc = track.ToString();
                    if (audioDesc.Equals(desc, StringComparison.OrdinalIgnoreCase))
                    {
                        stream = track.stream;
                        break;
                    }
                }
                if (stream < 0) throw new ApplicationException();
                streams[i] = stream;
            }
            return streams;
        }
    }

    internal sealed class StreamSelectionTableVM : StreamSelectionVM
    {
        public StreamSelectionTableVM(IReadOnlyList<PendingStreamItem> items, int totalCount) : base("Select Audio Streams", headerText(items, totalCount))
        {
            this.items = new SelectorVM[items.Count];
            for (int i = 0; i < items.Count; ++i) this.items[i] = new SelectorVM(items[i]);
        }

        internal override bool isTable => true;

        public SelectorVM[] items { get; }

        public override bool allSelected()
        {
            foreach (SelectorVM vm in items)
                if (vm.selectedTrack == null)
                    return false;
            return true;
        }

        /// <summary>
        /// One stream per row, in the same order as the items given to the constructor; every row
        /// must already have a selection.
        /// </summary>
        public override int[] makeResult()
        {
            int[] codes = new int[this.items.Length];
            for (int i = 0; i < codes.Length; i++)
                codes[i] = this.items[i].selectedTrack!.stream;

            return codes;
        }
    }
}
