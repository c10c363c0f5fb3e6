using System;
using System.Numerics;
using System.Runtime.InteropServices;
using ComLight;

namespace EngineCommon;

/// <summary>
/// Functions exported by the native engine library, and the marshal directions of the interfaces
/// in this namespace: impl is implemented natively, callback in managed code.
/// </summary>
static class Exports
{
	const string dll = "Speech2Text.amd64.dll";

	internal const eMarshalDirection impl = eMarshalDirection.ToManaged;
	internal const eMarshalDirection callback = eMarshalDirection.ToNative;

	[DllImport( dll )]
	public static extern void clearLastError();

	/// <summary>
	/// The message stays owned by the engine, so it is copied rather than freed; null when no error
	/// is set.
	/// </summary>
	public static string? lastErrorMessage() =>
		Marshal.PtrToStringUni( lastErrorMessagePtr() );

	[DllImport( dll, EntryPoint = "lastErrorMessage" )]
	static extern IntPtr lastErrorMessagePtr();

	[DllImport( dll )]
	[return: MarshalAs( UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof( EngineFactoryMarshal ) )]
	public static extern iEngineFactory createFactory();

	[DllImport( dll )]
	public static extern void createdFactory( [MarshalAs( UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof( EngineFactoryMarshal ) )] iEngineFactory factory );

	[DllImport( dll )]
	public static extern Vector3 hsvFromRgb( uint bgr );

	[DllImport( dll )]
	public static extern Vector3 hsvInterpolate( Vector3 a, Vector3 b, float amount );

	[DllImport( dll )]
	public static extern uint rgbFromHsv( Vector3 hsv );
}
