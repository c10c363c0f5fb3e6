/*
 * Byte enums for license location and type, neither with a zero member, and a stdcall callback
 * that lists licenses with a context pointer.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
#pragma warning disable 649
namespace EngineCommon.Licensing
{
    public enum LicenseLocation : byte
    {
        [Description("all users")]
        Machine = 1,
        [Description("current user")]
        User
    }
    public enum LicenseType : byte
    {
        [Description("time-limited")]
        TimeLimited = 1,
        [Description("permanent")]
        Permanent,
        [Description("non-commercial")]
        NonCommercial
    }

    /// <summary>
    /// The marshaller sizes arr from length, parameter index 1, so a length of 3 yields a
    /// three-element array.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate int pfnListLicenses([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] LicenseDetails[] arr, int length, IntPtr pv);
}
