// Stand-in replacement for the ComLight interop library, written from its callers in Whisper.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ComLight
{
	/// <summary>Exposes managed objects to native code as COM objects</summary>
	public static class ManagedWrapper
	{
		const int E_NOINTERFACE = unchecked((int)0x80004002);
		static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");

		delegate int pfnQueryInterface(IntPtr pThis, in Guid iid, out IntPtr ppv);
		delegate uint pfnAddRefRelease(IntPtr pThis);

		/// <summary>Native objects of a managed object, one per interface; lives as long as the managed object</summary>
		static readonly ConditionalWeakTable<object, Dictionary<Guid, Wrapper>> s_wrappers = new();

		/// <summary>The native COM object of one managed object for one interface</summary>
		sealed class Wrapper
		{
			/// <summary>Address of the native object: its vtable pointer, followed by the vtable</summary>
			internal readonly IntPtr pointer;
			readonly Guid iid;
			readonly Delegate[] methods;
			int refCount;
			GCHandle handle;

			internal Wrapper(Delegate[] interfaceMethods, Guid iid)
			{
				this.iid = iid;
				methods = new Delegate[3 + interfaceMethods.Length];
				methods[0] = new pfnQueryInterface(queryInterface);
				methods[1] = new pfnAddRefRelease(addRef);
				methods[2] = new pfnAddRefRelease(release);
				interfaceMethods.CopyTo(methods, 3);

				pointer = Marshal.AllocHGlobal(IntPtr.Size * (1 + methods.Length));
				Marshal.WriteIntPtr(pointer, pointer + IntPtr.Size);
				for(int i = 0; i < methods.Length; i++)
					Marshal.WriteIntPtr(pointer, IntPtr.Size * (1 + i), Marshal.GetFunctionPointerForDelegate(methods[i]));
			}

			/// <summary>Only runs once native code holds no reference and the managed object is gone</summary>
			~Wrapper() => Marshal.FreeHGlobal(pointer);

			int queryInterface(IntPtr pThis, in Guid riid, out IntPtr ppv)
			{
				if(riid == iid || riid == IID_IUnknown)
				{
					addRef(pThis);
					ppv = pThis;
					return 0;
				}
				ppv = IntPtr.Zero;
				return E_NOINTERFACE;
			}

			/// <summary>While native code holds references, a GCHandle keeps this object and the delegates alive</summary>
			internal uint addRef(IntPtr pThis)
			{
				lock(methods)
				{
					if(++refCount == 1)
						handle = GCHandle.Alloc(this);
					return (uint)refCount;
				}
			}

			uint release(IntPtr pThis)
			{
				lock(methods)
				{
					if(--refCount == 0)
						handle.Free();
					return (uint)refCount;
				}
			}
		}

		/// <summary>Get the native COM object of a managed object, creating it on first use</summary>
		/// <param name="addRef">true when the pointer carries a reference for native code, false when it is only lent for one call</param>
		/// <param name="factory">Makes the delegates of the interface methods, in vtable order after IUnknown</param>
		public static IntPtr wrapManagedOneWay<I>(I? obj, bool addRef, Func<I, Delegate[]> factory, in Guid iid) where I : class
		{
			if(obj == null)
				return IntPtr.Zero;

			Dictionary<Guid, Wrapper> wrappers = s_wrappers.GetOrCreateValue(obj);
			Wrapper? wrapper;
			lock(wrappers)
			{
				if(!wrappers.TryGetValue(iid, out wrapper))
				{
					wrapper = new Wrapper(factory(obj), iid);
					wrappers.Add(iid, wrapper);
				}
			}
			if(addRef)
				wrapper.addRef(wrapper.pointer);
			return wrapper.pointer;
		}
	}
}
