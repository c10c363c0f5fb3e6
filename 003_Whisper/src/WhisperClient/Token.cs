using System.Runtime.InteropServices;

namespace ServiceContract;

/// <summary>
/// Opaque machine identity, made by the engine and passed back to it unchanged.
/// </summary>
[StructLayout (LayoutKind.Sequential, Size = 32)]
public struct Token
	{
	}
