/*
 * Exposes a managed iCaptureDeviceSink to native code as two function pointers, resize and
 * setItem, which return HRESULTs. CaptureDevice is the record passed by reference to setItem: two
 * wide strings, a backend and a role.
 */
using System;
using System.Runtime.InteropServices;
using ComLight;

namespace EngineCommon.Audio
{
	internal static class CaptureDeviceSinkMarshal
	{
		internal static Guid s_iid = new Guid("6472928e-55c8-470b-9532-987604fef079");

		static Delegate[] managedDelegates(iCaptureDeviceSink obj)
		{
			var pfnResize = new iCaptureDeviceSink_native.resize(onResize);
			var pfnSetItem = new iCaptureDeviceSink_native.setItem(onSetItem);
			return new Delegate[] { pfnResize, pfnSetItem };
			int onResize(IntPtr m, int count)
			{
				// Zero reports success; an exception becomes its HResult instead of crossing into
				// native code.
				try { obj.resize(count); return 0; } catch (Exception fail) { return fail.HResult; }
			}
			int onSetItem(IntPtr m, int idx, in CaptureDevice dev)
			{
				try { obj.setItem(idx, dev); return 0; } catch (Exception fail) { return fail.HResult; }
			}
		}

		private static readonly Func<iCaptureDeviceSink, Delegate[]> s_factory = managedDelegates;

		internal static iCaptureDeviceSink toManaged(IntPtr nativePointer, bool attach)
		{
			// Only a null pointer converts; this interface goes managed to native only.
			if (nativePointer == default)
				return null;
			throw new NotSupportedException("EngineCommon.Audio.iCaptureDeviceSink doesn't support native to managed marshaling direction");
		}

		internal static IntPtr toNative(iCaptureDeviceSink obj, bool addRef)
		{
			return ManagedWrapper.wrapManagedOneWay<iCaptureDeviceSink>(obj, addRef, s_factory, ref s_iid);
		}
	}

	public readonly struct CaptureDevice
	{
		[MarshalAs(UnmanagedType.LPWStr)]
		public readonly string		displayName;
		[MarshalAs(UnmanagedType.LPWStr)]
		public readonly string		endpoint;
		public readonly AudioCaptureBackend	backend;
		public readonly CaptureDeviceRole	role;
		public override string ToString()
		{
			return $"{backend} capture device: \"{displayName}\"";
		}
	}
}
