/*
 * Lets native code call managed sink objects by presenting each object to native code as a table
 * of delegates. The process only goes one way, from managed to native. For each sink interface,
 * managedDelegates builds one delegate per interface method; each delegate forwards the call to
 * the captured object and turns any exception into its HRESULT. toNative hands the object, that
 * delegate factory and the interface GUID to ComLight's ManagedWrapper.wrapManagedOneWay.
 * toManaged only accepts a zero pointer and returns null for it; any other pointer throws.
 */
using ComLight;
using System;
using System.Runtime.InteropServices;
using WhisperClient;

namespace Voxtral
{
	static class CaptureSinkInteropMarshal
	{
		/// <summary>
		/// The position of each delegate in the returned array decides which native method slot it
		/// answers, so the array must follow the interface's method order.
		/// </summary>
		static Delegate[] managedDelegates(iCaptureSinkInterop obj)
		{
			// The native this pointer arrives as 'a' and is ignored, because the target object is
			// captured. A true result maps to S_OK and a false result maps to S_FALSE.
			iCaptureSinkInterop_native.shouldCancel shouldCancel_deleg = (IntPtr a) =>
			{
				try
				{
					return obj.shouldCancel() ? HResults.S_OK : HResults.S_FALSE;
				}
				catch (Exception x)
				{
					// Exceptions must not unwind into native code, so the exception's HRESULT is
					// returned to the caller as a failure code.
					return x.HResult;
				}
			};

			// rsi points to cb UTF-8 bytes and is forwarded as the raw pointer and length. meta is
			// passed by readonly reference.
			iCaptureSinkInterop_native.word word_deleg = (IntPtr a, /* U8 const * */ IntPtr rsi, Int32 cb, in WordMetadata meta) =>
			{
				try
				{
					obj.word(rsi, cb, in meta);
					return HResults.S_OK;
				}
				catch (Exception x)
				{
					return x.HResult;
				}
			};

			// UnmanagedType.U1 marshals validUtf8 as a one-byte boolean, which matches the native
			// one-byte bool.
			iCaptureSinkInterop_native.textToken textToken_deleg = (IntPtr a, /* U8 const * */ IntPtr rsi, Int32 cb, Single prob, [MarshalAs(UnmanagedType.U1)] Boolean validUtf8) =>
			{
				try
				{
					obj.textToken(rsi, cb, prob, validUtf8);
					return HResults.S_OK;
				}
				catch (Exception x)
				{
					return x.HResult;
				}
			};

			iCaptureSinkInterop_native.onVoiceActivity onVoiceActivity_deleg = (IntPtr a, UInt64 bitmap) =>
			{
				try
				{
					obj.onVoiceActivity(bitmap);
					return HResults.S_OK;
				}
				catch (Exception x)
				{
					return x.HResult;
				}
			};

			iCaptureSinkInterop_native.performanceInfo performanceInfo_deleg = (IntPtr a, in LiveSessionPerf lsp) =>
			{
				try
				{
					obj.performanceInfo(in lsp);
					return HResults.S_OK;
				}
				catch (Exception x)
				{
					return x.HResult;
				}
			};

			// Five entries, in the same order as the interface's methods.
			return new Delegate[] {
				shouldCancel_deleg,
				word_deleg,
				textToken_deleg,
				onVoiceActivity_deleg,
				performanceInfo_deleg,
			};
		}

		/// <summary>
		/// Only the null case maps; every non-zero pointer throws, because this interface is only
		/// ever implemented in managed code.
		/// </summary>
		internal static iCaptureSinkInterop toManaged(IntPtr nativePointer, Boolean attach)
		{
			if (nativePointer == IntPtr.Zero)
			{
				return null;
			}

			throw new NotSupportedException("Voxtral.iCaptureSinkInterop doesn't support native to managed marshaling direction");
		}

		internal static IntPtr toNative(iCaptureSinkInterop obj, Boolean addRef)
		{
			return ManagedWrapper.wrapManagedOneWay(obj, addRef, s_factory, in s_iid);
		}

		/// <summary>
		/// Interface ID that the wrapper reports for objects made by toNative.
		/// </summary>
		internal static readonly Guid s_iid = new Guid("0c2819a3-29e6-4120-ab8f-2e457843477b");

		/// <summary>
		/// A static readonly field, so every toNative call reuses this single delegate instance
		/// instead of converting the method group again.
		/// </summary>
		static readonly Func<iCaptureSinkInterop, Delegate[]> s_factory = managedDelegates;

	}

	/// <summary>
	/// Follows the same one-way pattern for a larger sink. Most of its callbacks also carry an sn
	/// argument that is forwarded unchanged.
	/// </summary>
	static class TextSinkInterop2Marshal
	{
		static Delegate[] managedDelegates(iTextSinkInterop2 obj)
		{
			iTextSinkInterop2_native.shouldCancel shouldCancel_deleg = (IntPtr a) =>
			{
				try
				{
					return obj.shouldCancel() ? HResults.S_OK : HResults.S_FALSE;
				}
				catch (Exception x)
				{
					return x.HResult;
				}
			};

			// An out value must be set on every path, so a failed call still writes default before
			// returning the HRESULT.
			iTextSinkInterop2_native.getCallbackFlags getCallbackFlags_deleg = (IntPtr a, out TextCallbackFlags _RetVal) =>
			{
				try
				{
					_RetVal = obj.getCallbackFlags();
					return HResults.S_OK;
				}
				catch (Exception x)
				{
					_RetVal = default;
					return x.HResult;
				}
			};

			iTextSinkInterop2_native.word word_deleg = (IntPtr a, UInt32 sn, /* U8 const * */ IntPtr rsi, Int32 cb, in WordMetadata meta) =>
			{
				try
				{
					obj.word(sn, rsi, cb, in meta);
					return HResults.S_OK;
				}
				catch (Exception x)
				{
					return x.HResult;
				}
			};

			iTextSinkInterop2_native.segmentEdge segmentEdge_deleg = (IntPtr a, [MarshalAs(UnmanagedType.U1)] Boolean begin, Int64 timestamp) =>
			{
				try
				{
					obj.segmentEdge(begin, timestamp);
					return HResults.S_OK;
				}
				catch (Exception x)
				{
					return x.HResult;
				}
			};

			iTextSinkInterop2_native.textToken textToken_deleg = (IntPtr a, UInt32 sn, /* U8 const * */ IntPtr rsi, Int32 cb, Single prob, [MarshalAs(UnmanagedType.U1)] Boolean validUtf8) =>
			{
				try
				{
					obj.textToken(sn, rsi, cb, prob, validUtf8);
					return HResults.S_OK;
				}
				catch (Exception x)
				{
					return x.HResult;
				}
			};

			iTextSinkInterop2_native.specialToken specialToken_deleg = (IntPtr a, UInt32 sn, SpecialToken known, Single prob, UInt16 raw) =>
			{
				try
				{
					obj.specialToken(sn, known, prob, raw);
					return HResults.S_OK;
				}
				catch (Exception x)
				{
					return x.HResult;
				}
			};

			// The managed selectAudioTrack result goes back through _RetVal. tracks is a raw
			// pointer to tracksCount entries, forwarded as-is.
			iTextSinkInterop2_native.selectAudioTrack selectAudioTrack_deleg = (IntPtr a, out Int32 _RetVal, /* AudioTrackInterop const * */ IntPtr tracks, Int32 tracksCount) =>
			{
				try
				{
					_RetVal = obj.selectAudioTrack(tracks, tracksCount);
					return HResults.S_OK;
				}
				catch (Exception x)
				{
					_RetVal = default;
					return x.HResult;
				}
			};

			iTextSinkInterop2_native.onAudioInfo onAudioInfo_deleg = (IntPtr a, in EngineCommon.Audio.AudioTrackInterop audioTrack, /* iFileProgress* */ IntPtr fileProgress) =>
			{
				try
				{
					// The native progress pointer is wrapped through FileProgressMarshal with
					// attach false before the call reaches the sink.
					obj.onAudioInfo(in audioTrack, EngineCommon.Progress.FileProgressMarshal.toManaged(fileProgress, false));
					return HResults.S_OK;
				}
				catch (Exception x)
				{
					return x.HResult;
				}
			};

			iTextSinkInterop2_native.onFileBegin onFileBegin_deleg = (IntPtr a, Int64 duration) =>
			{
				try
				{
					obj.onFileBegin(duration);
					return HResults.S_OK;
				}
				catch (Exception x)
				{
					return x.HResult;
				}
			};

			iTextSinkInterop2_native.progressAudio progressAudio_deleg = (IntPtr a, Int64 completed) =>
			{
				try
				{
					obj.progressAudio(completed);
					return HResults.S_OK;
				}
				catch (Exception x)
				{
					return x.HResult;
				}
			};

			iTextSinkInterop2_native.progressLanguage progressLanguage_deleg = (IntPtr a, Int64 completed) =>
			{
				try
				{
					obj.progressLanguage(completed);
					return HResults.S_OK;
				}
				catch (Exception x)
				{
					return x.HResult;
				}
			};

			// Eleven entries, in the interface's method order.
			return new Delegate[] {
				shouldCancel_deleg,
				getCallbackFlags_deleg,
				word_deleg,
				segmentEdge_deleg,
				textToken_deleg,
				specialToken_deleg,
				selectAudioTrack_deleg,
				onAudioInfo_deleg,
				onFileBegin_deleg,
				progressAudio_deleg,
				progressLanguage_deleg,
			};
		}

		internal static iTextSinkInterop2 toManaged(IntPtr nativePointer, Boolean attach)
		{
			if (nativePointer == IntPtr.Zero)
			{
				return null;
			}

			throw new NotSupportedException("Voxtral.iTextSinkInterop2 doesn't support native to managed marshaling direction");
		}

		internal static IntPtr toNative(iTextSinkInterop2 obj, Boolean addRef)
		{
			return ManagedWrapper.wrapManagedOneWay(obj, addRef, s_factory, in s_iid);
		}

		internal static readonly Guid s_iid = new Guid("64f0ac81-8a98-43e9-ac09-8bd8b5dc42ae");

		static readonly Func<iTextSinkInterop2, Delegate[]> s_factory = managedDelegates;

	}
}
