/*
 * Holds transcribed words as display segments. MutableSegment collects words under a lock as they
 * arrive from any thread, then raises textUpdated on the WPF dispatcher thread. immutableCopy
 * snapshots its lists into an ImmutableSegment, whose arrays never change and whose update event
 * does nothing. SegmentBase keeps the owner and provides the TextBlock rendering helpers:
 * firstAppendIndex decides how many existing Run inlines can be kept, and createItem builds a
 * formatted Run with a tooltip.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using EngineCommon.Views;
using CollectionUtils;
using System.Windows.Controls;
using System.Windows.Documents;
using Whisper;
namespace Voxtral.ViewModels
{
    internal sealed partial class ImmutableSegment : SegmentBase, iTextSegmentVM, iTextSegmentBase
    {
        private readonly byte[] textBytes;
        private readonly int[] textIndex;
        private readonly string[] textStrings;
        private readonly WordMetadata[] words;

        public ImmutableSegment(iTextHost owner,
            List<byte> textBytes,
            List<int> textIndex,
            List<string> textStrings,
            List<WordMetadata> words) : base(owner)
        {
            // ToArray copies each list, so words added to the source segment afterwards never
            // reach this snapshot.
            this.textBytes = textBytes.ToArray();
            this.textIndex = textIndex.ToArray();
            this.textStrings = textStrings.ToArray();
            this.words = words.ToArray();
        }

        void iTextSegmentVM.appendPlain(System.Text.StringBuilder sb)
        {
            var text = decodeBytes(textBytes, timestamps: false);
            sb.Append(text);
        }

        void iTextSegmentBase.appendText(System.Text.StringBuilder sb)
        {
            var text = decodeBytes(textBytes, timestamps: true);
            sb.AppendLine(text);
        }

        /// <summary>
        /// The text of this segment never changes, so handlers are discarded and never invoked.
        /// </summary>
        event Action<iTextSegmentVM> iTextSegmentVM.textUpdated
        {
            add { }
            remove { }
        }
    }

    internal sealed partial class MutableSegment : SegmentBase, iTextSegmentVM, iMutableTextSegment, iTextSegmentBase
    {
        private readonly System.Windows.Threading.Dispatcher dispatcher;
        private readonly object syncRoot;
        /// <summary>
        /// These are parallel lists, written only under syncRoot. textBytes holds every word's
        /// UTF-8 back to back, textIndex the end offset of each word within it, textStrings each
        /// word decoded on its own, and words the metadata of each word. After adding a 3-byte word
        /// and then a 2-byte word, textIndex is [3, 5].
        /// </summary>
        private readonly List<byte> textBytes;
        private readonly List<int> textIndex;
        private readonly List<string> textStrings;
        private readonly List<WordMetadata> words;
        /// <summary>
        /// Created once, so BeginInvoke calls from worker threads don't allocate a new delegate
        /// each time.
        /// </summary>
        private readonly Action<object> pfnPostUpdate;

        public event Action<iTextSegmentVM> textUpdated;

        public MutableSegment(System.Windows.Threading.Dispatcher dispatcher, iTextHost owner) : base(owner)
        {
            this.dispatcher = dispatcher;
            this.syncRoot = new object();
            this.textBytes = new List<byte>(4096);
            this.textIndex = new List<int>(64);
            this.textStrings = new List<string>(64);
            this.words = new List<WordMetadata>(64);
            this.pfnPostUpdate = this.postUpdateImpl;
        }

        public void clear(object autoScrollVm)
        {
            lock (syncRoot)
            {
                textBytes.Clear();
                textIndex.Clear();
                textStrings.Clear();
                words.Clear();
            }
            // Notification runs after the lock is released, so syncRoot is never held while
            // handlers run.
            postUpdate(autoScrollVm);
        }

        public bool isEmpty
        {
            get
            {
                lock (syncRoot)
                {
                    // Emptiness is judged by the metadata list; addWord grows all four lists
                    // together.
                    return words.Count <= 0;
                }
            }
        }

        public void addWord(ReadOnlySpan<byte> utf8, in WordMetadata meta, object autoScrollVm)
        {
            lock (syncRoot)
            {
                textBytes.AddRange(utf8);
                // Recorded after AddRange, so the entry is this word's end offset, which is also
                // where the next word starts.
                textIndex.Add(textBytes.Count);
                textStrings.Add(decodeBytes(utf8, false));
                words.Add(meta);
            }
            postUpdate(autoScrollVm);
        }

        iTextSegmentBase iMutableTextSegment.immutableCopy()
        {
            lock (syncRoot)
            {
                // Built while the lock is still held, so the four lists are copied in a consistent
                // state and never midway through an addWord.
                return new ImmutableSegment(this.owner, textBytes, textIndex, textStrings, words);
            }
        }

        private void postUpdate(object autoScrollVm)
        {
            // Calls from a background thread are queued asynchronously to the dispatcher, while on
            // the UI thread the update runs at once; either way, handlers run on the dispatcher's
            // thread.
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(pfnPostUpdate, autoScrollVm);
            }
            else
            {
                postUpdateImpl(autoScrollVm);
            }
        }

        private void postUpdateImpl(object autoScrollVm)
        {
            if (autoScrollVm != null)
            {
                SegmentAutoScroll.addingItem(autoScrollVm);
            }
            textUpdated?.Invoke(this);
        }

        void iTextSegmentVM.appendPlain(System.Text.StringBuilder sb)
        {
            string text;
            lock (syncRoot)
            {
                // Only the decode needs the lock; sb is appended to after the lock is released.
                text = decodeBytes(textBytes.span(), timestamps: false);
            }
            sb.Append(text);
        }

        void iTextSegmentBase.appendText(System.Text.StringBuilder sb)
        {
            string text;
            lock (syncRoot)
            {
                text = decodeBytes(textBytes.span(), timestamps: true);
            }
            sb.AppendLine(text);
        }

        void iMutableTextSegment.addWord(ReadOnlySpan<byte> utf8, in WordMetadata meta, object autoScrollVm)
        {
            this.addWord(utf8, in meta, autoScrollVm);
        }
    }

    internal abstract partial class SegmentBase
    {
        /// <summary>
        /// Remembers, for each TextBlock, the TextViewPrefs its inlines were last built with.
        /// Because the keys are weak, a TextBlock can be collected without being removed from this
        /// table.
        /// </summary>
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<TextBlock, object> viewPrefsCache = new ConditionalWeakTable<TextBlock, object>();

        public iTextHost owner { get; }

        public SegmentBase(iTextHost owner)
        {
            this.owner = owner;
        }

        private static TextViewPrefs? lookupViewPrefs(TextBlock key)
        {
            object value;
            if (!viewPrefsCache.TryGetValue(key, out value))
            {
                return null;
            }
            // A stored object of any other type yields null, the same as a missing entry.
            if (value is TextViewPrefs)
            {
                return (TextViewPrefs)value;
            }
            return null;
        }

        /// <summary>
        /// Same as <code>TextBlock.InlineCollection.count</code>, otherwise (if <code>viewPrefs</code> or <code>textStrings</code> have 
        /// changed), clears it and returns <code>zero</code>.
        /// </summary>
        protected int firstAppendIndex(TextBlock textBlock, TextViewPrefs viewPrefs, IReadOnlyList<string> textStrings)
        {
            InlineCollection inlines = textBlock.Inlines;
            // More inlines than strings means the text was cleared or shortened, so the inlines
            // are rebuilt from scratch.
            if (inlines.Count <= textStrings.Count)
            {
                TextViewPrefs? cachedPrefs = lookupViewPrefs(textBlock);
                // Changed prefs are recorded and the code falls through to clearing, because every
                // existing Run was formatted with the old prefs.
                if (viewPrefs != cachedPrefs)
                {
                    viewPrefsCache.AddOrUpdate(textBlock, viewPrefs);
                }
                else
                {
                    if (inlines.Count == 0)
                    {
                        return 0;
                    }
                    // Each existing Run must hold the same string as the word at its position.
                    // With strings [a, b, c] and Runs [a, b], the method returns 2, so only c is
                    // appended.
                    int index = 0;
                    bool allMatch = true;
                    foreach (Inline item in inlines)
                    {
                        if (!(item is Run run))
                        {
                            allMatch = false;
                            break;
                        }
                        if (run.Text != textStrings[index])
                        {
                            allMatch = false;
                            break;
                        }
                        index = checked(index + 1);
                    }
                    if (allMatch)
                        return inlines.Count;
                }
            }
            inlines.Clear();
            return 0;
        }

        /// <summary>
        /// One static buffer is reused for every tooltip, so createItem calls must not overlap
        /// across threads.
        /// </summary>
        private static readonly System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(128);

        protected static Inline createItem(string text, in WordMetadata meta, TextViewPrefs viewPrefs, int utf8Bytes, bool timestamps)
        {
            Run run = new Run(text);
            WordDisplayUtils.applyFormatting(run, in meta, viewPrefs);
            WordDisplayUtils.printTooltip(stringBuilder, text, in meta, utf8Bytes, timestamps);
            run.ToolTip = stringBuilder.ToString();
            return run;
        }
    }
}
