/*
 * Exposes a managed iCaptureSink to native code: toNative passes ManagedWrapper the interface ID
 * and a factory that builds one delegate per native method, each forwarding to the managed object.
 * The delegates catch exceptions and return their HResult. Only null converts in the
 * native-to-managed direction.
 */
using System;
using EngineCommon;
using System.Runtime.InteropServices;
using ComLight;

namespace Whisper
{
	//! Marshaling of Whisper.iCaptureSink
	internal static class CaptureSinkMarshal
	{
		#region C# QE internals
		/// <summary>
		/// This is not readonly because toNative passes it by ref.
		/// </summary>
		internal static Guid s_iid = new Guid("29558d49-2032-47e4-b024-e7b5210a7f0d");
		
		private static readonly Func<iCaptureSink, Delegate[]> s_factory = managedDelegates;
		private static Delegate[] managedDelegates(iCaptureSink obj)
		{
			var del1 = new iCaptureSink_native.shouldCancel((_this) =>
			{
				try {
					// A false answer becomes 1 and true becomes 0, so a cancel request reaches
					// native code as 0.
					return !obj.shouldCancel() ? 1 : 0;
				}
				catch (Exception e) { return e.HResult; }
			}
			);
			var del2 = new iCaptureSink_native.onNewText((nint _this, in LiveCapturePointers pointers) =>
			{
				try {
					obj.onNewText(in pointers);
					return 0;
				}
				catch (Exception e) { return e.HResult; }
			}
			);
			var del3 = new iCaptureSink_native.onVoiceActivity((_this, bitmap) =>
			{
				try {
					obj.onVoiceActivity(bitmap);
					return 0;
				}
				catch (Exception e) { return e.HResult; }
			}
			);
			var del4 = new iCaptureSink_native.latencyInfo((nint _this, in LatencyInfo info) =>
			{
				try {
					obj.latencyInfo(in info);
					return 0;
				}
				catch (Exception e) { return e.HResult; }
			}
			);
			var del5 = new iCaptureSink_native.gpuUtilisation((_this, percentage) =>
			{
				try {
					obj.gpuUtilisation(percentage);
					return 0;
				}
				catch (Exception e) { return e.HResult; }
			}
			);
			var del6 = new iCaptureSink_native.transcribeTime((_this, ticks) =>
			{
				try {
					obj.transcribeTime(ticks);
					return 0;
				}
				catch (Exception e) { return e.HResult; }
			}
			);
			var del7 = new iCaptureSink_native.liveFilter((nint _this, out nint _RetVal) =>
			{
				try {
					// The managed sink's filter is wrapped for native code with addRef set. On an
					// exception the out value is set to 0, so it is always assigned.
					_RetVal = Whisper.Capture.LiveTokensFilterMarshal.toNative(obj.liveFilter(), true);
					return 0;
				}
				catch (Exception e) { _RetVal = 0; return e.HResult; }
			}
			);
			return new Delegate[] { del1, del2, del3, del4, del5, del6, del7 };
		}
		
		//! Pointer is obtained and released
		internal static iCaptureSink toManaged(nint nativePointer, bool attach)
		{
			if (nativePointer == 0) return null;
			throw new NotSupportedException("Whisper.iCaptureSink doesn't support native to managed marshaling direction");
		}
		
		internal static nint toNative(iCaptureSink obj, bool addRef)
			=> ManagedWrapper.wrapManagedOneWay(obj, addRef, s_factory, ref s_iid);
		#endregion
	}
}
