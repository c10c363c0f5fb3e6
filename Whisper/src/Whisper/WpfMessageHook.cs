using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Whisper {

	/// <summary> Subscribable HWND message handler hook for (interopable) WPF </summary>
	/// <remarks> WARNING: Use WeakReferences to your objects in the callback instead of flat object references! </remarks>
	public static class WpfMessageHook {
		/// <summary> Subscribe a hook called for every message received by the window.
		/// The hook returns non-null to stop propagation through the chain
		/// and make the system consider the message as handled;
		/// or returns null to allow other hooks or WPF itself to handle this message too. </summary><remarks>
		/// * The callback is on the UI thread.
		/// * Avoid long running synchronous work inside message handler.
		/// * Exceptions thrown by a hook are swallowed, and the message is then considered handled. </remarks>
		public static void subscribe(Window window, iWindowMessageHook hook) {
			// The table holds the window weakly, so subscribing does not keep a closed window or
			// its hook list alive.
			var data = subscribers.GetValue(window, wnd => new Subscriber());
			// Duplicate subscription of the same hook object is rejected rather than silently
			// ignored.
			if (!data.hooks.Add(hook))
				throw new InvalidOperationException("Already subscribed");
			if (data.hooked)
				return;
			var wih = new WindowInteropHelper(window);
			var hwnd = wih.Handle;
			// No HWND yet: attaching is deferred to SourceInitialized, which fires once the handle
			// exists.
			if (hwnd == IntPtr.Zero) {
				// Just in case
				window.SourceInitialized += window_SourceInitialized;
				return;
			}
			data.sourceInitialised = true;
			if (!data.hooked) {
				// Only once.
				var source = HwndSource.FromHwnd(hwnd);
				source.AddHook(data.sourceHook);
				data.hooked = true;
			}
		}
		/// <summary> Remove message hook </summary>
		/// <returns> True if found. False on not found. </returns>
		public static bool unsubscribe(Window window, iWindowMessageHook hook) {
			// Removal never detaches the HwndSource hook; an emptied set just makes hookFunc
			// return unhandled.
			if (!subscribers.TryGetValue(window, out var data))
				return false;
			if (!data.hooks.Remove(hook))
				return false;
			// Remembering 'hooked' isn't probably worth it in this situation, since changing hooked -> false is non-trivial.
			return true;
		}
		/// <summary> Used only if window handle is created AFTER the hook subscription </summary>
		private static void window_SourceInitialized(object sender, EventArgs e) {
			var window = (Window) sender;
			// Detach first so this one-shot handler cannot run twice for the same window.
			window.SourceInitialized -= window_SourceInitialized;
			if (!subscribers.TryGetValue(window, out var data))
				return;
			// A later subscribe may already have attached the hook after the handle appeared.
			if (data.hooked)
				return;
			var wih = new WindowInteropHelper(window);
			var hwnd = wih.Handle;
			data.sourceInitialised = true;
			// Only once.
			var source = HwndSource.FromHwnd(hwnd);
			source.AddHook(data.sourceHook);
			data.hooked = true;
		}

		private static readonly ConditionalWeakTable<Window, Subscriber> subscribers = new ConditionalWeakTable<Window, Subscriber>();

		private sealed class Subscriber {
			public readonly HwndSourceHook sourceHook;
			public bool sourceInitialised;
			public bool hooked;
			public readonly HashSet<iWindowMessageHook> hooks = new HashSet<iWindowMessageHook>();
			private readonly List<iWindowMessageHook> hooksList = new List<iWindowMessageHook>();

			public Subscriber() {
				// Stored in a field so the delegate passed to AddHook stays reachable as long as
				// this Subscriber.
				sourceHook = hookFunc;
			}

			private IntPtr hookFunc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
				// A hook may send another message, which re-enters here while an outer call still
				// enumerates hooksList; that inner call takes a list of its own.
				var list = hooksList.Count == 0 ? hooksList : new List<iWindowMessageHook>();
				try {
					if (hooks.Count <= 0) {
						handled = false;
						return IntPtr.Zero;
					}
					// Arbitrary code may mingle with 'hooks' collection while this is going on.
					list.Clear();
					list.AddRange(hooks);
					foreach (var hook in list) {
						// Check for `null` (not handled).
						if (hook.windowMessageHook(hwnd, msg, wParam, lParam) is IntPtr r) {
							handled = true;
							return r;
						}
					}
					handled = false;
					return IntPtr.Zero;
				}
				catch (Exception) {
					// A throwing hook marks the message handled, so WPF does not process it
					// either.
					handled = true;
					return IntPtr.Zero;
				}
				finally {
					// Cleared in finally so the snapshot holds no hook references between
					// messages.
					list.Clear();
				}
			}
		}
	}
}
