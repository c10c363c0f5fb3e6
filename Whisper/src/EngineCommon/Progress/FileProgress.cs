/*
 * Brings a native iFileProgress COM object into managed code. toManaged builds a proxy that binds
 * the interface's two vtable slots to delegates. toNative accepts only objects that are already
 * such native-backed runtime classes and hands back their pointer. Every other managed object is
 * rejected.
 */
using System;
using System.Runtime.InteropServices;
using ComLight;

namespace EngineCommon.Progress
{
	internal static class FileProgressMarshal
	{
		internal static readonly Guid s_iid = new Guid("75e93cbd-2e28-49dd-866b-5e7cdea5f449");

		internal static iFileProgress toManaged(IntPtr nativePointer, bool attach)
		{
			if (nativePointer == default)
				return null;
			return iFileProgress_proxy.create(nativePointer, attach);
		}

		internal static IntPtr toNative(iFileProgress obj, bool addRef)
		{
			if (obj == null)
				return default;
			RuntimeClass rco = obj as RuntimeClass;
			if (rco != null)
			{
				// With addRef, the caller receives its own native reference on top of the proxy's
				// reference.
				if (addRef)
					rco.retainObject();
				return rco.nativePointer;
			}

			throw new NotSupportedException("EngineCommon.Progress.iFileProgress doesn't support managed to native marshaling direction");
		}
	}

	internal sealed class iFileProgress_proxy : RuntimeClass, iFileProgress
	{
		internal static iFileProgress_proxy create(IntPtr nativePointer, bool attach)
		{
			IntPtr[] vtbl = readVirtualTable(nativePointer, 2);
			return new iFileProgress_proxy(nativePointer, vtbl, attach);
		}
		private iFileProgress_proxy(IntPtr nativePointer, IntPtr[] vtbl, bool attach) : base(nativePointer, vtbl, attach, FileProgressMarshal.s_iid)
		{
			// The first three vtable slots belong to IUnknown, so this interface's methods start
			// at index 3.
			m_renderBitmap	= Marshal.GetDelegateForFunctionPointer<iFileProgress_native.renderBitmap	>(vtbl[0+3]);
			m_getUpdateSequence = Marshal.GetDelegateForFunctionPointer<iFileProgress_native.getUpdateSequence>(vtbl[1+3]);
		}

		void iFileProgress.renderBitmap(IntPtr rdi, int length, int stride, in ProgressBitmapColours colours)
		{
			// A failing HRESULT becomes an exception, while getUpdateSequence passes its raw int
			// back unchanged.
			ErrorCodes.throwForHR(m_renderBitmap(m_nativePointer, rdi, length, stride, colours));
		}

		int iFileProgress.getUpdateSequence()
		{
			return m_getUpdateSequence(m_nativePointer);
		}

		private readonly iFileProgress_native.renderBitmap m_renderBitmap;
		private readonly iFileProgress_native.getUpdateSequence m_getUpdateSequence;
	}
}
