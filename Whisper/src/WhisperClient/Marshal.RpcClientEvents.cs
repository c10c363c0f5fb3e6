/*
 * Lets native code call a managed RPC event sink by presenting it as a table of twelve delegates.
 * The process only goes one way, from managed to native. Each delegate converts its native
 * arguments, then calls the sink. Object pointers become managed wrappers, and C strings become
 * .NET strings. Each delegate reports success as S_OK and reports any exception as its HRESULT.
 * toNative passes the sink, the delegate factory and the IID to ManagedWrapper.wrapManagedOneWay.
 * toManaged accepts only a zero pointer.
 */
using ComLight;
using System;
using System.Runtime.InteropServices;

namespace WhisperClient
{
	static class RpcClientEventsMarshal
	{
		static Delegate[] managedDelegates(iRpcClientEvents obj)
		{
			// The client pointer is wrapped through RpcClientMarshal.toManaged with attach false,
			// so a zero pointer reaches the sink as null.
			iRpcClientEvents_native.connected connected_deleg = (IntPtr a, /* iRpcClient** */ IntPtr client) =>
			{
				try
				{
					obj.connected(
					   RpcClientMarshal.toManaged(client, false)
					   );

					return HResults.S_OK;
				}
				catch (Exception x)
				{
					return x.HResult;
				}
			};

			// LPStr marshals the message from an ANSI C string; a null pointer arrives as a null
			// string.
			iRpcClientEvents_native.requestFailed requestFailed_deleg = (IntPtr a, Int32 hr, [MarshalAs(UnmanagedType.LPStr)] String message) =>
			{
				try
				{
					obj.requestFailed(
					   hr,
					   message
					   );

					return HResults.S_OK;
				}
				catch (Exception x)
				{
					return x.HResult;
				}
			};

			iRpcClientEvents_native.connectionFailed connectionFailed_deleg = (IntPtr a, Int32 hr, [MarshalAs(UnmanagedType.LPStr)] String message) =>
			{
				try
				{
					obj.connectionFailed(
					   hr,
					   message
					   );

					return HResults.S_OK;
				}
				catch (Exception x)
				{
					return x.HResult;
				}
			};

			// The native read stream is wrapped as a managed Stream through ComLight's
			// ReadStreamMarshaller before the sink reads it.
			iRpcClientEvents_native.licenceObtained licenceObtained_deleg = (IntPtr a, /* IReadStream** */ IntPtr license) =>
			{
				try
				{
					obj.licenceObtained(
					   ComLight.IO.ReadStreamMarshaller.toManaged(license, false)
					   );

					return HResults.S_OK;
				}
				catch (Exception x)
				{
					return x.HResult;
				}
			};

			iRpcClientEvents_native.authLink authLink_deleg = (IntPtr a, in AuthLinkResponse messageBody) =>
			{
				try
				{
					obj.authLink(
					   in messageBody
					   );

					return HResults.S_OK;
				}
				catch (Exception x)
				{
					return x.HResult;
				}
			};

			iRpcClientEvents_native.forgotPassword forgotPassword_deleg = (IntPtr a, in ForgotPasswordResponse messageBody) =>
			{
				try
				{
					obj.forgotPassword(
					   in messageBody
					   );

					return HResults.S_OK;
				}
				catch (Exception x)
				{
					return x.HResult;
				}
			};

			iRpcClientEvents_native.newUser newUser_deleg = (IntPtr a, in NewUserResponse messageBody) =>
			{
				try
				{
					obj.newUser(
					   in messageBody
					   );

					return HResults.S_OK;
				}
				catch (Exception x)
				{
					return x.HResult;
				}
			};

			iRpcClientEvents_native.setDisplayName setDisplayName_deleg = (IntPtr a, in SetDisplayNameResponse messageBody) =>
			{
				try
				{
					obj.setDisplayName(
					   in messageBody
					   );

					return HResults.S_OK;
				}
				catch (Exception x)
				{
					return x.HResult;
				}
			};

			iRpcClientEvents_native.signin signin_deleg = (IntPtr a, in SigninResponse messageBody) =>
			{
				try
				{
					obj.signin(
					   in messageBody
					   );

					return HResults.S_OK;
				}
				catch (Exception x)
				{
					return x.HResult;
				}
			};

			// The refreshAccount callback uses the same SigninResponse type as the signin
			// callback.
			iRpcClientEvents_native.refreshAccount refreshAccount_deleg = (IntPtr a, in SigninResponse messageBody) =>
			{
				try
				{
					obj.refreshAccount(
					   in messageBody
					   );

					return HResults.S_OK;
				}
				catch (Exception x)
				{
					return x.HResult;
				}
			};

			iRpcClientEvents_native.signout signout_deleg = (IntPtr a, in SignoutResponse messageBody) =>
			{
				try
				{
					obj.signout(
					   in messageBody
					   );

					return HResults.S_OK;
				}
				catch (Exception x)
				{
					return x.HResult;
				}
			};

			iRpcClientEvents_native.validateMail validateMail_deleg = (IntPtr a, in ValidateMailResponse messageBody) =>
			{
				try
				{
					obj.validateMail(
					   in messageBody
					   );

					return HResults.S_OK;
				}
				catch (Exception x)
				{
					return x.HResult;
				}
			};

			// Twelve entries, in the event interface's method order.
			return new Delegate[] {
				 connected_deleg,
				 requestFailed_deleg,
				 connectionFailed_deleg,
				 licenceObtained_deleg,
				 authLink_deleg,
				 forgotPassword_deleg,
				 newUser_deleg,
				 setDisplayName_deleg,
				 signin_deleg,
				 refreshAccount_deleg,
				 signout_deleg,
				 validateMail_deleg,
			};
		}

		/// <summary>
		/// Only zero maps to null; non-zero pointers throw, because this sink is implemented in
		/// managed code.
		/// </summary>
		internal static iRpcClientEvents toManaged(IntPtr nativePointer, Boolean attach)
		{
			if (nativePointer == IntPtr.Zero)
			{
				return null;
			}

			throw new NotSupportedException("WhisperClient.iRpcClientEvents doesn't support native to managed marshaling direction");
		}

		internal static IntPtr toNative(iRpcClientEvents obj, Boolean addRef)
		{
			return ManagedWrapper.wrapManagedOneWay(obj, addRef, s_factory, in s_iid);
		}

		/// <summary>
		/// Interface ID given to the wrapper that toNative creates.
		/// </summary>
		internal static readonly Guid s_iid = new Guid("4983506a-a286-4f8b-a196-21e28aafa0ec");

		/// <summary>
		/// A single cached delegate that every toNative call passes to the wrapper.
		/// </summary>
		static readonly Func<iRpcClientEvents, Delegate[]> s_factory = managedDelegates;

	}
}
