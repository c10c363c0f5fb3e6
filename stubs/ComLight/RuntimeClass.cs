// Stand-in replacement for the ComLight interop library, written from its callers in Whisper.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace ComLight
{
	/// <summary>Base class of the proxies of native COM objects; holds one reference to the object until disposed</summary>
	public abstract class RuntimeClass : IDisposable
	{
		protected IntPtr m_nativePointer;
		readonly IntPtr m_addRef, m_release;
		int m_released;

		public IntPtr nativePointer => m_nativePointer;

		/// <param name="attach">true to adopt a reference the caller already holds, false to add one</param>
		/// <param name="iid">The interface of vtbl; it is not queried again</param>
		protected RuntimeClass(IntPtr nativePointer, IntPtr[] vtbl, bool attach, Guid iid)
		{
			m_nativePointer = nativePointer;
			m_addRef = vtbl[1];
			m_release = vtbl[2];
			if(!attach)
				addRef();
		}

		/// <summary>Read the vtable of a native object: the 3 IUnknown methods, then methodsCount more</summary>
		protected static IntPtr[] readVirtualTable(IntPtr nativePointer, int methodsCount)
		{
			IntPtr[] vtbl = new IntPtr[3 + methodsCount];
			Marshal.Copy(Marshal.ReadIntPtr(nativePointer), vtbl, 0, vtbl.Length);
			return vtbl;
		}

		unsafe void addRef() =>
			((delegate* unmanaged[Stdcall]<IntPtr, uint>)m_addRef)(m_nativePointer);

		/// <summary>Add a reference to the native object that this proxy never releases, even at Dispose</summary>
		public void retainObject() => addRef();

		/// <summary>Release the reference this proxy holds; later calls do nothing</summary>
		public unsafe void Dispose()
		{
			if(Interlocked.Exchange(ref m_released, 1) == 0)
				((delegate* unmanaged[Stdcall]<IntPtr, uint>)m_release)(m_nativePointer);
		}
	}
}
