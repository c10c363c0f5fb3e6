/*
 * Lets managed code call a native debug-options object. create reads three methods from the native
 * vtable, and the proxy stores a delegate for each one. Every interface call passes the native
 * pointer to its delegate and throws if the returned HRESULT is a failure. DebugOptionsMarshal
 * wraps non-zero pointers in the proxy, and converts only proxies back to native pointers.
 */
using System;

namespace Whisper.Options
{

	sealed class iDebugOptions_proxy : ComLight.RuntimeClass, iDebugOptions, IDisposable
	{
		readonly iDebugOptions_native.setLoggingFlags m_setLoggingFlags;
		readonly iDebugOptions_native.saveLiveAudio m_saveLiveAudio;
		readonly iDebugOptions_native.saveLiveWindows m_saveLiveWindows;

		internal static iDebugOptions_proxy create(IntPtr nativePointer, Boolean attach)
		{
			// Three is the number of this interface's own methods; the constructor reads them from
			// slots 3 to 5, after the three standard IUnknown slots.
			return new iDebugOptions_proxy(nativePointer, readVirtualTable(nativePointer, 3), attach);
		}

		iDebugOptions_proxy(IntPtr nativePointer, IntPtr[] vtbl, Boolean attach)
			: base(nativePointer, vtbl, attach, DebugOptionsMarshal.s_iid)
		{
			// Each slot is converted once here, so later calls go straight through the cached
			// delegate.
			m_setLoggingFlags = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<iDebugOptions_native.setLoggingFlags>(vtbl[3]);
			m_saveLiveAudio = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<iDebugOptions_native.saveLiveAudio>(vtbl[4]);
			m_saveLiveWindows = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<iDebugOptions_native.saveLiveWindows>(vtbl[5]);
		}

		void iDebugOptions.setLoggingFlags(EngineCommon.eDebugLoggingFlags flags)
		{
			// throwForHR turns a failing HRESULT into an exception, so the method returns normally
			// only on success.
			ComLight.ErrorCodes.throwForHR(m_setLoggingFlags(m_nativePointer, flags));
		}

		void iDebugOptions.saveLiveAudio(String completeAudio, String folderWindowDumps, Boolean keepSilence)
		{
			ComLight.ErrorCodes.throwForHR(m_saveLiveAudio(m_nativePointer, completeAudio, folderWindowDumps, keepSilence));
		}

		void iDebugOptions.saveLiveWindows(String path)
		{
			ComLight.ErrorCodes.throwForHR(m_saveLiveWindows(m_nativePointer, path));
		}

	}

	static class DebugOptionsMarshal
	{
		internal static iDebugOptions toManaged(IntPtr nativePointer, Boolean attach)
		{
			if (nativePointer == IntPtr.Zero)
			{
				return null;
			}

			return iDebugOptions_proxy.create(nativePointer, attach);
		}

		internal static IntPtr toNative(iDebugOptions obj, Boolean addRef)
		{
			if (obj == null)
			{
				return IntPtr.Zero;
			}

			// Only objects that already wrap a native pointer can go back; the pointer is returned
			// with a reference added when addRef asks for one.
			if (obj is ComLight.RuntimeClass nativeObject)
			{
				if (addRef)
					nativeObject.retainObject();
				return nativeObject.nativePointer;
			}

			throw new NotSupportedException("Whisper.Options.iDebugOptions doesn't support managed to native marshaling direction");
		}

		/// <summary>
		/// Interface ID passed to the RuntimeClass base by the proxy constructor.
		/// </summary>
		internal static readonly Guid s_iid = new Guid("017ad644-840e-40af-a3ef-59308e984647");

	}
}
