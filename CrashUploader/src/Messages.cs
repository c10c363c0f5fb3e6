/*
 * Registers a named window message once, in the static constructor, and posts it as a broadcast so
 * any window registered for the same name receives it. A failed registration or post becomes an
 * exception built from the last Win32 error.
 */
using System;
using System.Runtime.InteropServices;

namespace CrashUploader;

internal static class Messages
{
	public static uint WM_RESTORE_UPLOADER { get; }

	[DllImport("user32.dll", EntryPoint = "RegisterWindowMessageW", ExactSpelling = true, SetLastError = true,
		CharSet = CharSet.Unicode)]
	private static extern uint RegisterWindowMessageW(string name);

	static Messages()
	{
		// Every process registering the same string gets the same message number, which is how
		// separate processes agree on it; zero means failure.
		WM_RESTORE_UPLOADER = RegisterWindowMessageW("954a1f7e-7091-4b31-8cb3-9d6faa179a0e");

		if(WM_RESTORE_UPLOADER == 0)
			throwFail();
	}

	[DllImport("user32.dll", EntryPoint = "PostMessageW", ExactSpelling = true, SetLastError = true)]
	[return: MarshalAs(UnmanagedType.Bool)]
	private static extern bool PostMessageW(nint hWnd, uint Msg, nint wParam, nint lParam);

	public static void postRestoreMessage()
	{
		// 0xFFFF is HWND_BROADCAST, so the message is queued to all top-level windows and the call
		// doesn't wait for them.
		if(!PostMessageW(0xFFFF, WM_RESTORE_UPLOADER, 0, 0))
			throwFail();
	}

	private static void throwFail()
	{
		// Relies on SetLastError on both imports, so the last error belongs to the call that
		// failed.
		Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
	}
}
