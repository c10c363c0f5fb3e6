using ComLight;
using EngineCommon;
using Cgml;
using System.Runtime.InteropServices;

namespace EngineCommon;

// to commerate the valid graphics adapters we will/might us
[ComInterface("d85d70b3-4def-4bfb-9d3e-7e1b58500240", eMarshalDirection.ToNative)]
public interface iGraphicAdaptersSink
{
    /// <summary>
    /// Change the size of the collection, discarding any extras or filling in with empty descriptors
    /// </summary>
    void resize(int count);

    /// <summary>
    /// Set the collection entry at idx to descritpion desc
    /// </summary>
    void setItem(int idx, in AdapterDesc desc);
}

/// <summary>
/// Native signatures for the adapter sink; each returns an HRESULT.
/// </summary>
internal static class iGraphicAdaptersSink_native
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int resize(nint pThis, int count);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int setItem(nint pThis, int idx, in AdapterDesc desc);
}
