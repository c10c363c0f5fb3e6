/*
 * Declares the stdcall function-pointer signatures for the client's native request methods, one
 * delegate per method. Each delegate takes the native object pointer as an explicit first argument
 * and returns an int status. Request payloads are passed with `in`, so the callee receives a
 * read-only reference to the caller's struct.
 */
using System.Runtime.InteropServices;
using ComLight;

using System.Runtime.CompilerServices;
namespace WhisperClient;

internal static class iRpcClient_native
{
    /// <summary>
    /// `machine` is passed by read-only reference, while `packedVersion` travels as a plain 32-bit
    /// unsigned value.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]    
    public delegate int anonEvaluation(nint pThis, in ServiceContract.Token machine, uint packedVersion);
    
    

    /// <summary>
    /// The request struct's layout must match what the native side expects, because it is read
    /// through the reference.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]    
    public delegate int authLink(nint pThis, in AuthLinkRequest messageBody);
    
    

    /// <summary>
    /// Takes no payload; only the object pointer identifies what is being acted on.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]    
    public delegate int cancelRequest(nint pThis);
    
    

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]    
    public delegate int forgotPassword(nint pThis, in ForgotPasswordRequest messageBody);
    
    

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]    
    public delegate int issueLicense(nint pThis, in IssueLicenseRequest messageBody);
    
    

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]    
    public delegate int newUser(nint pThis, in NewUserRequest messageBody);
    
    

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]    
    public delegate int refreshAccount(nint pThis, in RefreshAccountRequest messageBody);
    
    

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]    
    public delegate int setDisplayName(nint pThis, in SetDisplayNameRequest messageBody);
    
    

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]    
    public delegate int signin(nint pThis, in SigninRequest messageBody);
    
    

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]    
    public delegate int signout(nint pThis, in SignoutRequest messageBody);
    
    

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]    
    public delegate int validateMail(nint pThis, in ValidateMailRequest messageBody);
    
    

}
