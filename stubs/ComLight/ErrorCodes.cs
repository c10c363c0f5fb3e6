// Stand-in replacement for the ComLight interop library, written from its callers in Whisper.
using System.Runtime.InteropServices;

namespace ComLight
{
	public static class ErrorCodes
	{
		/// <summary>Throw an exception for a failed HRESULT, keeping the code in its HResult; success codes like S_FALSE pass</summary>
		public static void throwForHR(int hr) => Marshal.ThrowExceptionForHR(hr);
	}
}
