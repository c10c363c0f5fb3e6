/*
 * Log severity levels from Error at zero up to Debug, plus the stdcall callback that receives log
 * text.
 */
using System.Runtime.InteropServices;

public enum LogLevel : byte
{
    Error = 0,
    Warning = 1,
    Info = 2,
    Debug = 3,
}

[UnmanagedFunctionPointer(CallingConvention.StdCall)]
public delegate void LogMessageDelegate(uint packed, [MarshalAs(UnmanagedType.LPWStr)] string message);
