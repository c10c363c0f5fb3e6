using System.Runtime.InteropServices;

namespace ServiceContract;

/// <summary>
/// Opaque machine identity, made by the engine and passed back to it unchanged. No file gives its
/// size; 32 bytes is a guess.
/// </summary>
[StructLayout (LayoutKind.Sequential, Size = 32)]
public struct Token
	{
	}
