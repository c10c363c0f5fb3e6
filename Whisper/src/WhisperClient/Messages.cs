/*
 * Request and response bodies passed by readonly reference into iRpcClient and back out through
 * iRpcClientEvents. Strings marshal as wide LPWStr and bools as single bytes (U1), which keeps the
 * native layout fixed. Many requests carry a session Guid, which SigninResponse supplies, and
 * several identify the machine with a ServiceContract.Token.
 */
using System;
using System.Runtime.InteropServices;

using static System.Runtime.InteropServices.UnmanagedType;

namespace WhisperClient;

/// <summary>
/// Sends the session, the machine token and a readable machine name; the response carries a code
/// and a tls flag.
/// </summary>
public struct AuthLinkRequest
	{
	public Guid session;
	public ServiceContract.Token machineId;
	[MarshalAs (LPWStr)] public string machineName;
	}

public struct AuthLinkResponse
	{
	[MarshalAs (LPWStr)] public string code;
	[MarshalAs (U1)] public bool tls;
	}

public struct ForgotPasswordRequest
	{
	[MarshalAs (LPWStr)] public string mail;
	}

public struct ForgotPasswordResponse
	{
	[MarshalAs (U1)] public bool success;
	}

public struct IssueLicenseRequest
	{
	public Guid session;
	public ServiceContract.Token machine;
	[MarshalAs (LPWStr)] public string displayName;
	public byte type;
	}

public struct NewUserRequest
	{
	[MarshalAs (LPWStr)] public string mail;
	[MarshalAs (LPWStr)] public string displayName;
	[MarshalAs (LPWStr)] public string password;
	}

public struct NewUserResponse
	{
	[MarshalAs (U1)] public bool success;
	[MarshalAs (LPWStr)] public string statusMessage;
	}

public struct RefreshAccountRequest
	{
	public Guid session;
	public ServiceContract.Token machine;
	}

public struct SetDisplayNameRequest
	{
	public Guid session;
	[MarshalAs (LPWStr)] public string displayName;
	}

public struct SetDisplayNameResponse
	{
	[MarshalAs (U1)] public bool success;
	}

public struct SigninRequest
	{
	[MarshalAs (LPWStr)] public string mail;
	[MarshalAs (LPWStr)] public string password;
	public ServiceContract.Token machine;
	public uint clientVersion;
	}

/// <summary>
/// Returned by both signin and refreshAccount in iRpcClientEvents, so both calls yield the same
/// account fields.
/// </summary>
public struct SigninResponse
	{
	public Guid session;
	[MarshalAs (LPWStr)] public string displayName;
	public uint flags;
	public uint evaluation;
	public ulong available;
	public ulong transferable;
	public long issuedTimestamp;
	public byte issued;
	[MarshalAs (U1)] public bool fakeMoney;
	}

public struct SignoutRequest
	{
	public Guid session;
	}

public struct SignoutResponse
	{
	[MarshalAs (U1)] public bool success;
	}

public struct ValidateMailRequest
	{
	public Guid session;
	}

public struct ValidateMailResponse
	{
	[MarshalAs (U1)] public bool success;
	}
