// Stand-in replacement for the ComLight interop library, written from its callers in Whisper.
using System;

namespace ComLight
{
	/// <summary>Which side implements a COM interface</summary>
	public enum eMarshalDirection : byte
	{
		/// <summary>Implemented in native code, called from managed code</summary>
		ToManaged = 1,
		/// <summary>Implemented in managed code, called from native code</summary>
		ToNative = 2,
	}

	/// <summary>Marks a COM interface with its IID; the marshallers are written by hand</summary>
	[AttributeUsage(AttributeTargets.Interface)]
	public sealed class ComInterfaceAttribute : Attribute
	{
		public ComInterfaceAttribute(string iid, eMarshalDirection direction) { }
	}

	/// <summary>The method's return value is the native method's out parameter at this index</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RetValIndexAttribute : Attribute
	{
		public RetValIndexAttribute(int index) { }
	}

	/// <summary>The stream parameter crosses as a native read stream</summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class ReadStreamAttribute : Attribute { }
}
