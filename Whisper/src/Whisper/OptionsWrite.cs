using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Whisper;

/// <summary>
/// Serialises <see cref="TranscribeOptions"/> into the blob the engine reads.
/// </summary>
/// <remarks>
/// Little-endian, no padding: a uint <see cref="eOptionsField"/> mask, a uint
/// <see cref="eDecodingOptionsField"/> mask (0 without decoding options), then the value of each set
/// field in bit order; the DecodingOptions value is the set decoding fields in their bit order.
/// A bit is set for a field that is not null, a bool that is true, or debug flags that are not 0.
/// Bools have no value. float and int take 4 bytes, TimeSpan 8 bytes of ticks, debug flags 2 bytes;
/// a string is an int count of UTF-16 units then the units; temperatures an int count then the
/// floats; clip timestamps an int count then start and end ticks of each slice.
/// </remarks>
static class OptionsWrite
	{
	/// <summary>
	/// The pinned blob; its pointer stays valid until disposed.
	/// </summary>
	public sealed class Blob : IDisposable
		{
		GCHandle handle;

		internal Blob (byte[] data) => handle = GCHandle.Alloc (data, GCHandleType.Pinned);

		public static explicit operator nint (Blob blob) => blob.handle.AddrOfPinnedObject ();

		public void Dispose ()
			{
			if (handle.IsAllocated)
				handle.Free ();
			}
		}

	public static Blob write (TranscribeOptions options)
		{
		var ms = new MemoryStream ();
		var w = new BinaryWriter (ms);
		void str (string s)
			{
			w.Write (s.Length);
			w.Write (Encoding.Unicode.GetBytes (s));
			}

		eOptionsField of = 0;
		eDecodingOptionsField df = 0;
		// The masks go first, once known
		w.Write (0UL);

		if (options.temperatures is { } temps)
			{
			of |= eOptionsField.Temperatures;
			w.Write (temps.Count);
			foreach (float t in temps)
				w.Write (t);
			}
		if (options.compressionRatioThreshold is float crt)
			{
			of |= eOptionsField.CompressionRatioThreshold;
			w.Write (crt);
			}
		if (options.logprobThreshold is float lpt)
			{
			of |= eOptionsField.LogprobThreshold;
			w.Write (lpt);
			}
		if (options.noSpeechThreshold is float nst)
			{
			of |= eOptionsField.NoSpeechThreshold;
			w.Write (nst);
			}
		if (options.conditionOnPreviousText)
			of |= eOptionsField.ConditionOnPreviousText;
		if (options.initialPrompt is string ip)
			{
			of |= eOptionsField.InitialPrompt;
			str (ip);
			}
		if (options.carryInitialPrompt)
			of |= eOptionsField.CarryInitialPrompt;
		if (options.wordTimestamps)
			of |= eOptionsField.WordTimestamps;
		if (options.prependPunctuations is string pp)
			{
			of |= eOptionsField.PrependPunctuations;
			str (pp);
			}
		if (options.appendPunctuations is string ap)
			{
			of |= eOptionsField.AppendPunctuations;
			str (ap);
			}
		if (options.hallucinationSilenceThreshold is TimeSpan hst)
			{
			of |= eOptionsField.HallucinationSilenceThreshold;
			w.Write (hst.Ticks);
			}
		if (options.clipTimestamps is { } clips)
			{
			of |= eOptionsField.ClipTimestamps;
			w.Write (clips.Length);
			foreach (var c in clips)
				{
				w.Write (c.start.Ticks);
				w.Write (c.end.Ticks);
				}
			}
		if (options.debugLoggingFlags != 0)
			{
			of |= eOptionsField.DebugFlags;
			w.Write ((ushort)options.debugLoggingFlags);
			}

		if (options.decodingOptions is { } d)
			{
			of |= eOptionsField.DecodingOptions;
			if (d.sampleLen is int sl)
				{
				df |= eDecodingOptionsField.SampleLen;
				w.Write (sl);
				}
			if (d.bestOf is int bo)
				{
				df |= eDecodingOptionsField.BestOf;
				w.Write (bo);
				}
			if (d.beamSize is int bs)
				{
				df |= eDecodingOptionsField.BeamSize;
				w.Write (bs);
				}
			if (d.patience is float pa)
				{
				df |= eDecodingOptionsField.Patience;
				w.Write (pa);
				}
			if (d.lengthPenalty is float lp)
				{
				df |= eDecodingOptionsField.LengthPenalty;
				w.Write (lp);
				}
			if (d.prompt is string pr)
				{
				df |= eDecodingOptionsField.Prompt;
				str (pr);
				}
			if (d.prefix is string pf)
				{
				df |= eDecodingOptionsField.Prefix;
				str (pf);
				}
			if (d.suppressNonSpeechTokens)
				df |= eDecodingOptionsField.SuppressNonSpeechTokens;
			if (d.suppressCustom is string sc)
				{
				df |= eDecodingOptionsField.SuppressCustom;
				str (sc);
				}
			if (d.suppressBlank)
				df |= eDecodingOptionsField.SuppressBlank;
			if (d.withoutTimestamps)
				df |= eDecodingOptionsField.WithoutTimestamps;
			if (d.maxInitialTimestamp is TimeSpan mit)
				{
				df |= eDecodingOptionsField.MaxInitialTimestamp;
				w.Write (mit.Ticks);
				}
			if (d.unicodeFilter)
				df |= eDecodingOptionsField.UnicodeFilter;
			}

		w.Seek (0, SeekOrigin.Begin);
		w.Write ((uint)of);
		w.Write ((uint)df);
		return new Blob (ms.ToArray ());
		}
	}
