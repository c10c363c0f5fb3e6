/*
 * Drives a managed Voxtral text sink through the native object that TextSinkInterop2Marshal builds
 * around it. Each test reads function pointers from that object's vtable and calls them as the
 * engine would, then checks the HRESULT and what the sink received. Sink logs the callbacks it
 * supports into one string. The others throw NotSupportedException, which lets a test check that a
 * managed exception comes back as an HRESULT.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using EngineCommon.Audio;
using EngineCommon.Progress;
using Voxtral;
using Xunit;

namespace Speech2Text.Tests;

/// <summary>
/// A managed Voxtral.iTextSink behind TextSinkInterop2Marshal, called through the function
/// pointers of its native vtable the way the engine calls it.
/// </summary>
public sealed class VoxtralNativeTests
{
	sealed class Sink : iTextSink
	{
		public bool cancel;
		public readonly StringBuilder log = new StringBuilder();
		public iAudioTrack[]? tracks;

		bool iTextSink.shouldCancel => cancel;
		TextCallbackFlags iTextSink.callbackFlags => TextCallbackFlags.Segments | TextCallbackFlags.Words;
		void iTextSink.word(uint sn, ReadOnlySpan<byte> utf8, in WordMetadata meta) =>
			log.Append($"word {sn} {Encoding.UTF8.GetString(utf8)} {meta.countTokens}; ");
		void iTextSink.segmentEdge(bool begin, TimeSpan timestamp) => log.Append($"edge {begin} {timestamp}; ");
		void iTextSink.onFileBegin(TimeSpan duration) => log.Append($"file {duration}; ");
		/// <summary>
		/// Keeps the marshaled tracks for inspection and always picks index 1.
		/// </summary>
		int iTextSink.selectAudioTrack(iAudioTrack[] tracks)
		{
			this.tracks = tracks;
			return 1;
		}
		void iTextSink.textToken(uint sn, ReadOnlySpan<byte> utf8, float prob, bool validUtf8) => throw new NotSupportedException();
		void iTextSink.specialToken(uint sn, SpecialToken known, float prob, ushort raw) => throw new NotSupportedException();
		void iTextSink.onAudioInfo(iAudioTrack audioTrack, iFileProgress fileProgress) => throw new NotSupportedException();
		void iTextSink.progressAudio(TimeSpan completed) => throw new NotSupportedException();
		void iTextSink.progressLanguage(TimeSpan completed) => throw new NotSupportedException();
	}

	static IntPtr wrap(Sink sink) => TextSinkInterop2Marshal.toNative(sink.interopSink(), true);

	/// <summary>
	/// The delegate in vtable slot 3 + index.
	/// </summary>
	static T slot<T>(IntPtr obj, int index) where T : Delegate
	{
		// The object's first pointer-sized field is its vtable. The first three slots are the
		// IUnknown methods, so index 0 is the first sink method.
		IntPtr vtbl = Marshal.ReadIntPtr(obj);
		return Marshal.GetDelegateForFunctionPointer<T>(Marshal.ReadIntPtr(vtbl, (3 + index) * IntPtr.Size));
	}

	[Fact]
	public unsafe void transcribeFileCallbacks()
	{
		Sink sink = new Sink();
		IntPtr obj = wrap(sink);

		// The HRESULT is returned and the flags come back through the out parameter.
		Assert.Equal(0, slot<iTextSinkInterop2_native.getCallbackFlags>(obj, 1)(obj, out var flags));
		Assert.Equal(TextCallbackFlags.Segments | TextCallbackFlags.Words, flags);

		IntPtr eng = Marshal.StringToHGlobalUni("eng"), ger = Marshal.StringToHGlobalUni("ger"), aac = Marshal.StringToHGlobalUni("aac");
		AudioTrackInterop[] tracks =
		[
			new AudioTrackInterop(0, eng, aac, 48000, 1, 2),
			new AudioTrackInterop(0, ger, aac, 44100, 2, 6),
		];
		int selected;
		fixed(AudioTrackInterop* p = tracks)
			Assert.Equal(0, slot<iTextSinkInterop2_native.selectAudioTrack>(obj, 6)(obj, out selected, (IntPtr)p, 2));
		// The sink's index is returned through the out parameter, and the track fields arrive
		// marshaled into managed strings and ints.
		Assert.Equal(1, selected);
		Assert.Equal("ger", sink.tracks![1].language);
		Assert.Equal(6, sink.tracks[1].channels);

		// Times are 100 ns ticks: 600_000_000 is 60 s, logged as 00:01:00, and 15_000_000 is 1.5
		// s.
		slot<iTextSinkInterop2_native.onFileBegin>(obj, 8)(obj, 600_000_000);
		slot<iTextSinkInterop2_native.segmentEdge>(obj, 3)(obj, true, 15_000_000);
		WordMetadata meta = default;
		// Unsafe.AsRef writes the field through the readonly reference.
		Unsafe.AsRef(in meta.countTokens) = 2;
		byte[] utf8 = Encoding.UTF8.GetBytes("Grüß");
		fixed(byte* p = utf8)
			slot<iTextSinkInterop2_native.word>(obj, 2)(obj, 7, (IntPtr)p, utf8.Length, in meta);
		slot<iTextSinkInterop2_native.segmentEdge>(obj, 3)(obj, false, 25_000_000);
		Assert.Equal("file 00:01:00; edge True 00:00:01.5000000; word 7 Grüß 2; edge False 00:00:02.5000000; ", sink.log.ToString());
	}

	/// <summary>
	/// S_OK asks the engine to cancel, S_FALSE to go on.
	/// </summary>
	[Theory]
	[InlineData(true, 0)]
	[InlineData(false, 1)]
	public void shouldCancel(bool cancel, int hr)
	{
		// The result is inverted: a sink that wants to cancel gives S_OK (0), one that goes on
		// gives S_FALSE (1).
		Sink sink = new Sink { cancel = cancel };
		IntPtr obj = wrap(sink);
		Assert.Equal(hr, slot<iTextSinkInterop2_native.shouldCancel>(obj, 0)(obj));
	}

	[Fact]
	public void exceptionBecomesHResult()
	{
		IntPtr obj = wrap(new Sink());
		// textToken throws NotSupportedException in Sink; the wrapper returns that exception's
		// HResult instead of letting it reach the caller.
		int hr = slot<iTextSinkInterop2_native.textToken>(obj, 4)(obj, 1, 0, 0, 0.5f, true);
		Assert.Equal(new NotSupportedException().HResult, hr);
	}
}
