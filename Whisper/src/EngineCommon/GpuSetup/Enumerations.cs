/*
 * Numbers the sources of a default configuration 0 to 5 by position and declares a stdcall
 * callback for configuration entries.
 */
using EngineCommon.Options;
using System;
using System.Runtime.InteropServices;
#pragma warning disable 649
namespace EngineCommon.GpuSetup
{
    public enum DefaultConfigSource : byte
    {
        Automatic = 0,
        BuiltinCommon,
        BuiltinWildcard,
        BuiltinModel,
        UserCommon,
        UserModel
    }
    /// <summary>
    /// rsi with length locates the entries; pv carries the caller's context.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate int pfnConfigEntries(nint rsi, int length, IntPtr pv, long timestamp);
}
