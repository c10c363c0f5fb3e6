using System;

namespace System.Diagnostics.CodeAnalysis
{
	/// <summary>
	/// Lets nullable analysis know that the parameter is non-null when the method returns the given
	/// value.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
	public sealed class NotNullWhenAttribute : Attribute
	{
		/// <summary>Initializes the attribute with the specified return value condition.</summary>
		/// <param name="returnValue">
		/// The return value condition. If the method returns this value, the associated parameter
		/// will not be null.
		/// </param>
		public NotNullWhenAttribute(bool returnValue)
			=> ReturnValue = returnValue;

		/// <summary>Gets the return value condition.</summary>
		public bool ReturnValue { get; }
	}

	/// <summary>Specifies that the method doesn't return.</summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = false)]
	internal sealed class DoesNotReturnAttribute : Attribute
	{ }
}
