/*
 * COM interface the native side calls to fetch the current live token filters. The struct comes
 * back by value through the out parameter of the getFilters delegate.
 */
using ComLight;
using System;
using System.Runtime.InteropServices;

namespace Whisper.Capture;

[ComInterface ("97d043fe-9342-42ca-8b8f-7d47a2bab77c", eMarshalDirection.ToNative)]
public partial interface iLiveTokensFilter
	{
	[RetValIndex(0)]
	LiveTokensFilters getFilters ();
	}

/// <summary>
/// Native vtable slot of iLiveTokensFilter after IUnknown.
/// </summary>
internal static class iLiveTokensFilter_native
	{
	[UnmanagedFunctionPointer (CallingConvention.StdCall)]
	public delegate int getFilters (IntPtr pThis, out LiveTokensFilters _RetVal);
	}
