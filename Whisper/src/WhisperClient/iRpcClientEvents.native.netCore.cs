/*
 * Declares the stdcall callback signatures that native code invokes on the managed events sink:
 * one for each response kind, plus connection and failure notifications. Response bodies arrive as
 * read-only references to native structs. The two failure callbacks carry an int status together
 * with a UTF-16 message.
 */
using System.Runtime.InteropServices;
using ComLight;

namespace WhisperClient;

// iRpcClientEvents 
internal static class iRpcClientEvents_native
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]    
    public delegate int authLink(nint pThis, in AuthLinkResponse messageBody);
    
    

    /// <summary>
    /// `client` arrives as a raw native pointer rather than a marshalled object, so the handler
    /// decides how to wrap or keep it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]    
    public delegate int connected(nint pThis, nint client);
    
    

    /// <summary>
    /// `message` is marshalled from a null-terminated UTF-16 string into a managed string for the
    /// duration of the call.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]    
    public delegate int connectionFailed(nint pThis, int hr, [MarshalAs(UnmanagedType.LPWStr)] string message);
    
    

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]    
    public delegate int forgotPassword(nint pThis, in ForgotPasswordResponse messageBody);
    
    

    /// <summary>
    /// `license` is likewise a raw pointer, not a marshalled object.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]    
    public delegate int licenceObtained(nint pThis, nint license);
    
    

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]    
    public delegate int newUser(nint pThis, in NewUserResponse messageBody);
    
    

    /// <summary>
    /// Reuses `SigninResponse` as its payload, so any change to that struct affects both this
    /// callback and `signin`.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]    
    public delegate int refreshAccount(nint pThis, in SigninResponse messageBody);
    
    

    /// <summary>
    /// Has the same shape as `connectionFailed`, with an int status and a UTF-16 message, but it
    /// signals a failed request rather than a failed connection.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]    
    public delegate int requestFailed(nint pThis, int hr, [MarshalAs(UnmanagedType.LPWStr)] string message);
    
    

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]    
    public delegate int setDisplayName(nint pThis, in SetDisplayNameResponse messageBody);
    
    

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]    
    public delegate int signin(nint pThis, in SigninResponse messageBody);
    
    

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]    
    public delegate int signout(nint pThis, in SignoutResponse messageBody);
    
    

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]    
    public delegate int validateMail(nint pThis, in ValidateMailResponse messageBody);
    
    

}
