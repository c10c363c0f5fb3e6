/*
 * Keeps a growing transcript as one byte blob plus parallel lists: word start offsets, per-word
 * metadata and segments that point into the words by index and count. `add` appends a
 * `LiveCaptureSpans` batch by rebasing its offsets and word indices onto what is stored, and
 * merges a segment into the last stored one when the ids match. The segment helpers then slice
 * text, offsets or metadata back out for one segment. `m_wordIndex` always ends with an
 * end-of-text entry, so word i spans entries i and i+1. `LiveCaptureTextView` decodes the blob as
 * UTF-8 for the debugger.
 */
using System.Collections.Generic;
using Whisper.ViewModels;
using System;
using CollectionUtils;

namespace Whisper.Capture;

#region LiveCaptureText

//This class contains the details of the transcribed text.
//It is easy too find back the words or segments using their id (with Method findSegment).
[System.Diagnostics.DebuggerTypeProxy(typeof(LiveCaptureTextView))]
sealed record LiveCaptureText {
    readonly List<byte> textBlob = new();
    /// <summary>
    /// Starts with a single 0 so an empty text already has its end entry; `clear` restores this
    /// state.
    /// </summary>
    readonly List<Int32> m_wordIndex = new(1) { 0 };
    readonly List<WordMetadata> m_words = new();
    readonly List<SegmentMetadata> m_segments = new();

    public ReadOnlySpan<WordMetadata> words => m_words.span();
    
    public ReadOnlySpan<SegmentMetadata> segments => m_segments.span();

    public int countWords => m_words.Count;

    public ReadOnlySpan<byte> fullText() 
        => textBlob.span();
        
    public ReadOnlySpan<byte> wordText(int word) {
        if (word < 0 || word >= countWords) throw new ArgumentOutOfRangeException();
        var start = m_wordIndex[word];
        // Reading index word+1 relies on the trailing end entry, which exists for the last word
        // too.
        var end = m_wordIndex[word + 1];
        return textBlob.span().Slice(start, end - start);
    }

    public void clear() {
        textBlob.Clear();
        
        m_wordIndex.Clear();
        m_wordIndex.Add(0);
        
        m_words.Clear();
        
        m_segments.Clear();
    }

    public void add(in LiveCaptureSpans spans) {
        var index = textBlob.Count;
        textBlob.AddRange(spans.textBlob);
        // For example, 10 stored bytes with index [0,4,10], plus 6 incoming bytes with index
        // [0,3,6], gives [0,4,10,13,16] after the old end entry is dropped and every incoming
        // entry is shifted by 10.
        var wordIndex = spans.wordIndex;
        //[0]==0 by definition
        var stringOffset = index - wordIndex[0];
        //Last string in wordIndex is a dummy string.
        m_wordIndex.RemoveAt(m_wordIndex.Count - 1);
        foreach (var offset in wordIndex) 
        {
            m_wordIndex.Add(offset + stringOffset);
        }
        // Word count before appending, used to turn the batch's local `wordBegin` values into
        // global word positions.
        var totalWords = m_words.Count;
        m_words.AddRange(spans.words);
        
        foreach (var segment in spans.segments)
        {
            // Only the last stored segment is compared, and that includes one added earlier in
            // this same loop, so matching ids must arrive one after another to be merged.
            bool changeLastOne = false;
            var currentSegmentsCount = m_segments.Count;
            if (currentSegmentsCount > 0) {
                //Single transcribed segment can be sent as multiple segments
                //with the same id.
                var idx = currentSegmentsCount - 1;
                var last = m_segments[idx];
                changeLastOne = last.id == segment.id;
                if (changeLastOne) {
                    var newLength = segment.wordsCount + last.wordsCount;
                    // The merged segment keeps its original start, sums the word counts and takes
                    // the incoming mutable flag.
                    m_segments[idx] = new(last.id,last.wordBegin,newLength,segment.mutable);
                }
            }
            if (!changeLastOne) {
                var newSegment = new SegmentMetadata(segment.id,segment.wordBegin + totalWords,segment.wordsCount,segment.mutable);
                m_segments.Add(newSegment);
            }
        }
    }

    internal SegmentMetadata findSegment(Int32 id)
    {
        foreach (var s in m_segments) {
            if (s.id == id) return s;
        }
        // A linear search, so an unknown id throws rather than returning a default.
        throw new ArgumentException();
    }

    internal void copySegment(Int32 id, List<byte> retTextBlob, List<Int32> wordIndex, 
        List<WordMetadata> words, out bool mutable) {
        var segment = findSegment(id);
        mutable = segment.mutable;
        var startWord = segment.wordBegin;
        var endWord = startWord + segment.wordsCount;
        var startTb = m_wordIndex[startWord];
        var endTb = m_wordIndex[endWord];
        var lengthTb = endTb - startTb; 
        // The three output lists are overwritten, not appended to, and they receive a standalone
        // copy of the segment whose offsets start at 0.
        retTextBlob.Clear();
        retTextBlob.Capacity = lengthTb;
        retTextBlob.AddRange(textBlob.span().Slice(startTb,lengthTb));
        
        var words_count = endWord - startWord;
        wordIndex.Clear();
        wordIndex.Capacity = words_count+1;
        words.Clear();
        words.Capacity = endWord-startWord;
        for (int i = 0; i < words_count; ++i) {
            var offset = (m_wordIndex[i+startWord] - startTb);
            wordIndex.Add(offset);
            words.Add(m_words[i+startWord]);
        }
        //Add the tail.
        wordIndex.Add(retTextBlob.Count);
    }

    internal ReadOnlySpan<byte> segmentText(in SegmentMetadata segment) {
        var startWord = segment.wordBegin;
        var endWord = startWord + segment.wordsCount;
        var startTb = m_wordIndex[startWord];
        var endTb = m_wordIndex[endWord];
        var lengthTb = endTb - startTb; 
        return textBlob.span().Slice(startTb,lengthTb);
    }

    /// <summary>
    /// Appends only the end offset of each of the segment's words, not its start 0, rebased onto
    /// `prevLength`. This lets the caller join several segments into one index that already has its
    /// leading entry. For example, a segment whose word offsets are 10, 13 and 16, with prevLength
    /// 5, adds 8 and 11.
    /// </summary>
    internal void segmentIndex(in SegmentMetadata segment, List<int> wordIndex, int prevLength) {
        wordIndex.reserveExtra(segment.wordsCount);
        int startTb = m_wordIndex[segment.wordBegin];
        for (int i = segment.wordBegin+segment.wordsCount, k = segment.wordBegin+1; k <= i; ++k) {
            int index = m_wordIndex[k];
            index -= startTb;
            index += prevLength;
            wordIndex.Add(index);
        }
    }

    internal ReadOnlySpan<WordMetadata> segmentMeta(in SegmentMetadata segment)
        => words.Slice(segment.wordBegin, segment.wordsCount);

    public LiveCaptureSpans spans() {
        var tb = fullText();
        var wordIdx = m_wordIndex.span();
        var wordMeta = m_words.span();
        var segments = m_segments.span();
        return new LiveCaptureSpans(tb,wordIdx,wordMeta,segments);
    }
}
#endregion

#region LiveCaptureTextView

//This class is for the debugger proxy. It takes the arguments the transcribed data version
//the and materializes the words in simple string array to facilitate the debugging of the
//bugs that could be alive in LiveCaptureText.
sealed record LiveCaptureTextView {
    public readonly string fullText;
    public readonly string[] words;

    public LiveCaptureTextView(LiveCaptureText txt) {
        var enc = System.Text.Encoding.UTF8;
        fullText = enc.GetString(txt.fullText());
        words = new string[txt.countWords];
        for (int i = 0; i < txt.countWords; ++i)
            words[i] = enc.GetString(txt.wordText(i));
    }
}

#endregion
