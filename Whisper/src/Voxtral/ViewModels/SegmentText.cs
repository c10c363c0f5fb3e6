using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Voxtral.ViewModels
{
    internal sealed partial class ImmutableSegment
    {
        void iTextSegmentVM.makeText(TextBlock textBlock, TextViewPrefs viewPrefs, bool timestamps)
            => appendWords(textBlock, viewPrefs, timestamps, textStrings, textIndex, words);
    }

    internal sealed partial class MutableSegment
    {
        void iTextSegmentVM.makeText(TextBlock textBlock, TextViewPrefs viewPrefs, bool timestamps)
        {
            lock (syncRoot)
                appendWords(textBlock, viewPrefs, timestamps, textStrings, textIndex, words);
        }
    }

    internal abstract partial class SegmentBase
    {
        /// <summary>
        /// Adds a run for each word after those the text block already shows.
        /// </summary>
        protected void appendWords(TextBlock textBlock, TextViewPrefs viewPrefs, bool timestamps,
            IReadOnlyList<string> textStrings, IReadOnlyList<int> textIndex, IReadOnlyList<WordMetadata> words)
        {
            InlineCollection inlines = textBlock.Inlines;
            for (int i = firstAppendIndex(textBlock, viewPrefs, textStrings); i < textStrings.Count; i++)
            {
                // textIndex holds the end offset of each word, so the one before is its start
                int utf8Bytes = textIndex[i] - (i > 0 ? textIndex[i - 1] : 0);
                inlines.Add(createItem(textStrings[i], words[i], viewPrefs, utf8Bytes, timestamps));
            }
        }

        /// <summary>
        /// The times of words come from their WordMetadata, never from the text bytes, so both
        /// forms decode the same text.
        /// </summary>
        protected static string decodeBytes(ReadOnlySpan<byte> utf8, bool timestamps)
            => Encoding.UTF8.GetString(utf8);
    }
}
