/*
 * Holds the token filter settings and the word and segment metadata exchanged with native
 * live-capture code, and exposes managed iLiveTokensFilter objects to native callers.
 * LiveTokensFilters packs four optional thresholds and a zero-duration switch into a flag word
 * plus four floats. A clear flag means its float is ignored and kept at zero.
 * LiveTokensFilterMarshal wraps a managed filter as a one-way object whose single getFilters slot
 * calls the managed method and turns exceptions into HRESULTs. LiveTokensDefaultFilter supplies
 * the shared instance that defaults() reads.
 */
using ComLight;
using EngineCommon;
using System;
using System.Runtime.InteropServices;

namespace Whisper.Capture
{
    using static iLiveTokensFilter_native;

    static class LiveTokensFilterMarshal
    {
        /// <summary>
        /// Marshals managed-to-native only: the object is wrapped with the delegate table from
        /// s_factory under s_iid, and addRef is passed through to ComLight.
        /// </summary>
        internal static IntPtr toNative(iLiveTokensFilter? obj, bool addRef) => ManagedWrapper.wrapManagedOneWay<iLiveTokensFilter>(obj, addRef, s_factory, s_iid);
        internal static iLiveTokensFilter? toManaged(IntPtr nativePointer, bool attach)
        {
            // A null native pointer maps to null, and any other pointer throws because
            // native-to-managed marshaling is not supported.
            if (nativePointer == IntPtr.Zero)
                return null;
            throw new NotSupportedException("Whisper.Capture.iLiveTokensFilter doesn't support native to managed marshaling direction");
        }
        internal static readonly Guid s_iid = new("97d043fe-9342-42ca-8b8f-7d47a2bab77c");
        static readonly Func<iLiveTokensFilter, Delegate[]> s_factory = managedDelegates;
        /// <summary>
        /// Builds the one-entry delegate table, and the lambda captures obj so each wrapper calls
        /// back into its own managed filter.
        /// </summary>
        static Delegate[] managedDelegates(iLiveTokensFilter obj) => [new getFilters((IntPtr thiz, out LiveTokensFilters _RetVal) => {
			try
			{
                _RetVal = obj.getFilters();
				return 0;
			}
			catch (Exception e)
			{
				// On failure the out value becomes default, whose flags are None, and the
				// exception's HResult is returned instead of 0.
				_RetVal = default;
				return e.HResult;
			}
		})];
    }

    public readonly struct LiveTokensFilters
    {
		[Flags]
		internal enum eFilters : uint
		{
			None = 0,
			TextProb = 1 << 0,
			TokensProb = 1 << 1,
			TextVad = 1 << 2,
			TokensVad = 1 << 3,
			ZeroDuration = 1 << 4,
		}

		/// <summary>
		/// Bit set of enabled filters; each float field counts only when its bit is set.
		/// </summary>
		internal readonly eFilters filters;
        internal readonly float m_textProb, m_tokensProb, m_textVad, m_tokenVad;

        public bool anyEnabledFilter => filters != 0;
        public bool zeroDuration => (filters & eFilters.ZeroDuration) != 0;
        public float? textProbability => getFloat(m_textProb, eFilters.TextProb);
        public float? tokenProbability => getFloat(m_tokensProb, eFilters.TokensProb);
        public float? textVad => getFloat(m_textVad, eFilters.TextVad);
        public float? tokenVad => getFloat(m_tokenVad, eFilters.TokensVad);
        /// <summary>
        /// Maps a clear bit to null; with the default filter, tokenProbability is null because
        /// TokensProb is not set.
        /// </summary>
        private float? getFloat(float field, eFilters bit) => (filters & bit) != 0 ? field : null;

        public LiveTokensFilters(bool zeroDuration, float? textProbability, float? tokenProbability, float? textVad, float? tokenVad)
        {
            // Every float starts at zero so disabled slots hold a known value, which equals relies
            // on.
            m_textProb = m_tokensProb = m_textVad = m_tokenVad = 0;
            filters = eFilters.None;
            if (zeroDuration)
                filters |= eFilters.ZeroDuration;
            if (textProbability is not null)
            {
                filters |= eFilters.TextProb;
                m_textProb = textProbability.Value;
            }
            if (tokenProbability is not null)
            {
                filters |= eFilters.TokensProb;
                m_tokensProb = tokenProbability.Value;
            }
            if (textVad is not null)
            {
                filters |= eFilters.TextVad;
                m_textVad = textVad.Value;
            }
            if (tokenVad is not null)
            {
                filters |= eFilters.TokensVad;
                m_tokenVad = tokenVad.Value;
            }
        }

        /// <summary>
        /// Values whose bit is clear are dropped to zero, so two instances with the same flags and
        /// enabled values compare equal even if the raw inputs differed.
        /// </summary>
        internal LiveTokensFilters(eFilters filters, float textProbability, float tokenProbability, float textVad, float tokenVad)
        {
            m_textProb = m_tokensProb = m_textVad = m_tokenVad = 0;
            this.filters = filters;
            if ((filters & eFilters.TextProb) != 0)
                m_textProb = textProbability;
            if ((filters & eFilters.TokensProb) != 0)
                m_tokensProb = tokenProbability;
            if ((filters & eFilters.TextVad) != 0)
                m_textVad = textVad;
            if ((filters & eFilters.TokensVad) != 0)
                m_tokenVad = tokenVad;
        }

        /// <summary>
        /// Compares the flags and all four floats with ==, so a NaN threshold never equals itself.
        /// </summary>
        public bool equals(in LiveTokensFilters that)
        {
            if (filters != that.filters)
                return false;
            if (m_textProb != that.m_textProb)
                return false;
            if (m_tokensProb != that.m_tokensProb)
                return false;
            if (m_textVad != that.m_textVad)
                return false;
            if (m_tokenVad != that.m_tokenVad)
                return false;
            return true;
        }

        public static LiveTokensFilters defaults()
        {
            return LiveTokensDefaultFilter.defaultFilter.getFilters();
        }
    }

    public readonly ref struct LiveCaptureSpans
    {
        public readonly ReadOnlySpan<byte> textBlob;
        public readonly ReadOnlySpan<int> wordIndex;
        public readonly ReadOnlySpan<WordMetadata> words;
        public readonly ReadOnlySpan<SegmentMetadata> segments;

        internal LiveCaptureSpans(ReadOnlySpan<byte> textBlob, ReadOnlySpan<int> wordIndex, ReadOnlySpan<WordMetadata> words, ReadOnlySpan<SegmentMetadata> segments)
        {
            this.textBlob = textBlob;
            this.wordIndex = wordIndex;
            this.words = words;
            this.segments = segments;
        }
    }

    public static class LiveTokensDefaultFilter
    {
        /// <summary>
        /// One instance shared by all callers, and its settings are fixed at construction.
        /// </summary>
        static readonly iLiveTokensFilter s_default = new Impl();
		public static iLiveTokensFilter defaultFilter => s_default;

        sealed class Impl : iLiveTokensFilter
        {
            readonly LiveTokensFilters filters;
            public Impl()
            {
                // Zero-duration filter on, text probability 0.05, text VAD 0.07, token VAD 0.02,
                // token probability disabled.
                filters = new(true, 0.05F, null, 0.07F, 0.02F);
            }
            LiveTokensFilters iLiveTokensFilter.getFilters() => filters;
        }
    }

    public readonly struct WordMetadata
    {
        public readonly int startText, startTokens;
        public readonly ushort durationText, durationTokens;
        public readonly float probabilityText, probabilityTokens;
		public readonly ushort countTokens;
		public readonly WordStatus status;
		public readonly byte voiceText, voiceTokens;

		/// <summary>
		/// The checked add throws OverflowException instead of wrapping when start plus duration
		/// passes int.MaxValue.
		/// </summary>
		public int endText => checked(startText + durationText);
		public int endTokens => checked(startTokens + durationTokens);
		/// <summary>
		/// True when the text and token measurements disagree on start, duration or probability.
		/// </summary>
		private bool merged()
		{
			if (startText != startTokens)
				return true;
			if (durationText != durationTokens)
				return true;
			if (probabilityText != probabilityTokens)
				return true;
			return false;
		}

        public WordMetadata(int startText, ushort durationText, int startTokens, ushort durationTokens, float probabilityText, float probabilityTokens, ushort countTokens, WordStatus status, byte voiceText, byte voiceTokens)
        {
            this.startText = startText;
            this.durationText = durationText;
            this.startTokens = startTokens;
            this.durationTokens = durationTokens;
            this.probabilityText = probabilityText;
            this.probabilityTokens = probabilityTokens;
            this.voiceText = voiceText;
            this.voiceTokens = voiceTokens;
            this.countTokens = countTokens;
            this.status = status;
        }

		/// <summary>
		/// Starts and durations are in 10 ms units: durationText 25 with startText 150 prints as
		/// 250ms from 1.5s.
		/// </summary>
		public override string ToString()
            => $"{MiscUtils.pluralString(countTokens, "token")}: {durationText * 10}ms from {startText / 100.0}s, prob {probabilityText}";
    }

    public readonly struct SegmentMetadata
    {
        public readonly int id;
        public readonly int wordBegin, wordsCount;
        /// <summary>
        /// Marshaled as a single byte rather than the default four-byte BOOL.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)] public readonly bool mutable;
        public SegmentMetadata(int id, int wordBegin, int wordsCount, bool mutable)
        {
            this.id = id;
            this.wordBegin = wordBegin;
            this.wordsCount = wordsCount;
            this.mutable = mutable;
        }
    }

}
