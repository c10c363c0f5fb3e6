/*
 * Exposes a managed iTextSinkInterop to native code through ManagedWrapper, using a factory that
 * builds eight delegates forwarding each native call to the managed sink. Exceptions become
 * HResult return codes, and most delegates return 0 on success. onAudioInfo converts its native
 * progress pointer into a managed object first, and selectAudioTrack returns its answer through an
 * out parameter. Only null converts from native to managed.
 */
using System;
using EngineCommon.Audio;
using EngineCommon.Progress;
using System.Runtime.InteropServices;
using ComLight;

namespace Whisper
{
	//! Marshaling of Whisper.iTextSinkInterop
	internal static class TextSinkInteropMarshal
	{
		#region C# QE internals
		/// <summary>
		/// This is not readonly because toNative passes it by ref.
		/// </summary>
		internal static Guid s_iid = new Guid("1f9e61c5-8b86-4b5c-915a-d898f6db051c");
		
		private static readonly Func<iTextSinkInterop, Delegate[]> s_factory = managedDelegates;
		private static Delegate[] managedDelegates(iTextSinkInterop obj)
		{
			var del1 = new iTextSinkInterop_native.shouldCancel((_this) =>
			{
				try {
					// As in the capture sink, false becomes 1 and true becomes 0, so a cancel
					// request reaches native code as 0.
					return !obj.shouldCancel() ? 1 : 0;
				}
				catch (Exception e) { return e.HResult; }
			}
			);
			var del2 = new iTextSinkInterop_native.onNewText((_this, segments, segmentsCount) =>
			{
				try {
					obj.onNewText(segments, segmentsCount);
					return 0;
				}
				catch (Exception e) { return e.HResult; }
			}
			);
			var del3 = new iTextSinkInterop_native.onAudioInfo((nint _this, in AudioTrackInterop audioTrack, nint fileProgress) =>
			{
				try {
					// The native file progress pointer is converted to a managed object on every
					// call, before the sink sees it.
					obj.onAudioInfo(in audioTrack, EngineCommon.Progress.FileProgressMarshal.toManaged(fileProgress, false));
					return 0;
				}
				catch (Exception e) { return e.HResult; }
			}
			);
			var del4 = new iTextSinkInterop_native.onSpokenLanguage((_this, id, name) =>
			{
				try {
					obj.onSpokenLanguage(id, name);
					return 0;
				}
				catch (Exception e) { return e.HResult; }
			}
			);
			var del5 = new iTextSinkInterop_native.selectAudioTrack((nint _this, out int _RetVal, nint tracks, int tracksCount) =>
			{
				try {
					// The sink's selection goes back through the out parameter. On an exception it
					// is set to 0, so native code always receives an assigned value alongside the
					// failing HResult.
					_RetVal = obj.selectAudioTrack(tracks, tracksCount);
					return 0;
				}
				catch (Exception e) { _RetVal = 0; return e.HResult; }
			}
			);
			var del6 = new iTextSinkInterop_native.onFileBegin((_this, duration) =>
			{
				try {
					obj.onFileBegin(duration);
					return 0;
				}
				catch (Exception e) { return e.HResult; }
			}
			);
			var del7 = new iTextSinkInterop_native.onWindowBegin((_this, begin, end) =>
			{
				try {
					obj.onWindowBegin(begin, end);
					return 0;
				}
				catch (Exception e) { return e.HResult; }
			}
			);
			var del8 = new iTextSinkInterop_native.onWindowEnd((_this, end) =>
			{
				try {
					obj.onWindowEnd(end);
					return 0;
				}
				catch (Exception e) { return e.HResult; }
			}
			);
			return new Delegate[] { del1, del2, del3, del4, del5, del6, del7, del8 };
		}
		
		//! Pointer is obtained and released
		internal static iTextSinkInterop toManaged(nint nativePointer, bool attach)
		{
			if (nativePointer == 0) return null;
			throw new NotSupportedException("Whisper.iTextSinkInterop doesn't support native to managed marshaling direction");
		}
		
		internal static nint toNative(iTextSinkInterop obj, bool addRef)
			=> ManagedWrapper.wrapManagedOneWay(obj, addRef, s_factory, ref s_iid);
		#endregion
	}
}
