/*
 * Wraps a managed iGameChatSink as a native-callable object: toNative gives ManagedWrapper the
 * interface ID and a factory that builds two delegates forwarding stateChanged and onNewText. Each
 * returns 0, or the caught exception's HResult. Native pointers are never turned back into managed
 * sinks; only null is accepted.
 */
using System;
using EngineCommon;
using System.Runtime.InteropServices;
using ComLight;

namespace Whisper
{
	//! Marshaling of Whisper.iGameChatSink
	internal static class GameChatSinkMarshal
	{
		#region C# QE internals
		/// <summary>
		/// This is not readonly because toNative passes it by ref.
		/// </summary>
		internal static Guid s_iid = new Guid("0f8b119a-c63e-49ad-8086-b2f910b32976");
		
		private static readonly Func<iGameChatSink, Delegate[]> s_factory = managedDelegates;
		private static Delegate[] managedDelegates(iGameChatSink obj)
		{
			var del1 = new iGameChatSink_native.stateChanged((_this, newState, why) =>
			{
				try {
					obj.stateChanged(newState, why);
					return 0;
				}
				catch (Exception e) { return e.HResult; }
			}
			);
			var del2 = new iGameChatSink_native.onNewText((nint _this, in GameChatPointers pointers) =>
			{
				try {
					obj.onNewText(in pointers);
					return 0;
				}
				catch (Exception e) { return e.HResult; }
			}
			);
			return new Delegate[] { del1, del2 };
		}
		
		//! Pointer is obtained and released
		internal static iGameChatSink toManaged(nint nativePointer, bool attach)
		{
			if (nativePointer == 0) return null;
			throw new NotSupportedException("Whisper.iGameChatSink doesn't support native to managed marshaling direction");
		}
		
		internal static nint toNative(iGameChatSink obj, bool addRef)
			=> ManagedWrapper.wrapManagedOneWay(obj, addRef, s_factory, ref s_iid);
		#endregion
	}
}
