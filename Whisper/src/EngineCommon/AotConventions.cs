using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace EngineCommon;

// Conventions for error codes returned by the native engine API
static class AotConventions
{
	// Clear the previous error state before calling the native API
	[MethodImpl( MethodImplOptions.AggressiveInlining )]
	public static void prologue() =>
		EngineCommon.Exports.clearLastError();

	// Exceptional path for throwForHR(), helps inlining
	[MethodImpl( MethodImplOptions.NoInlining )]
	static void throwException( int hr )
	{
		// A native message is preferred; prologue must run before the call, or a stale message
		// from an earlier failure would surface here.
		var message = EngineCommon.Exports.lastErrorMessage();
		if( message != null )
			throw new COMException( message, hr );

		// ThrowExceptionForHR throws for every negative hr, and only negative values reach this
		// method.
		Marshal.ThrowExceptionForHR( hr );
	}

	// Throw exceptions for HRESULT return values, ignoring boolean return values
	[MethodImpl( MethodImplOptions.AggressiveInlining )]
	public static void throwForHR( int hr )
	{
		if( hr >= 0 )
			return;

		throwException( hr );
	}

	// Throw exceptions for HRESULT return values, and return S_OK as true, S_FALSE as false
	[MethodImpl( MethodImplOptions.AggressiveInlining )]
	public static bool throwAndReturnBool( int hr )
	{
		// Success codes other than S_OK, for example S_FALSE = 1, return false.
		if( hr >= 0 )
			return hr == 0;

		throwException( hr );
		return false; //< Unreachable
	}
}
