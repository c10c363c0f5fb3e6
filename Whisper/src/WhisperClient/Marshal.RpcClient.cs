/*
 * Lets managed code call a native RPC client object. The proxy reads eleven interface methods from
 * the vtable and binds each one to a delegate. Each method sends a single request to native code
 * and throws if the immediate HRESULT fails. Replies are not returned from these calls; they
 * arrive later through the iRpcClientEvents callbacks that RpcClientProxy handles.
 * RpcClientMarshal wraps non-zero native pointers in the proxy. It converts only objects that
 * already wrap a native pointer back into pointers.
 */
using ComLight;
using System;

namespace WhisperClient
{

	sealed class iRpcClient_proxy : ComLight.RuntimeClass, iRpcClient, IDisposable
	{
		readonly iRpcClient_native.cancelRequest m_cancelRequest;
		readonly iRpcClient_native.anonEvaluation m_anonEvaluation;
		readonly iRpcClient_native.issueLicense m_issueLicense;
		readonly iRpcClient_native.authLink m_authLink;
		readonly iRpcClient_native.forgotPassword m_forgotPassword;
		readonly iRpcClient_native.newUser m_newUser;
		readonly iRpcClient_native.setDisplayName m_setDisplayName;
		readonly iRpcClient_native.signin m_signin;
		readonly iRpcClient_native.refreshAccount m_refreshAccount;
		readonly iRpcClient_native.signout m_signout;
		readonly iRpcClient_native.validateMail m_validateMail;

		internal static iRpcClient_proxy create(IntPtr nativePointer, Boolean attach)
		{
			// Eleven methods, placed in slots 3 to 13 after the three IUnknown slots.
			return new iRpcClient_proxy(nativePointer, readVirtualTable(nativePointer, 11), attach);
		}

		iRpcClient_proxy(IntPtr nativePointer, IntPtr[] vtbl, Boolean attach)
			: base(nativePointer, vtbl, attach, RpcClientMarshal.s_iid)
		{
			// The slot indexes must follow the native interface's method order; a shift would bind
			// every later method to the wrong function.
			m_cancelRequest = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<iRpcClient_native.cancelRequest>(vtbl[3]);
			m_anonEvaluation = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<iRpcClient_native.anonEvaluation>(vtbl[4]);
			m_issueLicense = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<iRpcClient_native.issueLicense>(vtbl[5]);
			m_authLink = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<iRpcClient_native.authLink>(vtbl[6]);
			m_forgotPassword = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<iRpcClient_native.forgotPassword>(vtbl[7]);
			m_newUser = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<iRpcClient_native.newUser>(vtbl[8]);
			m_setDisplayName = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<iRpcClient_native.setDisplayName>(vtbl[9]);
			m_signin = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<iRpcClient_native.signin>(vtbl[10]);
			m_refreshAccount = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<iRpcClient_native.refreshAccount>(vtbl[11]);
			m_signout = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<iRpcClient_native.signout>(vtbl[12]);
			m_validateMail = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<iRpcClient_native.validateMail>(vtbl[13]);
		}

		/// <summary>
		/// Takes no message. RpcClientProxy.Dispose calls it before releasing the client.
		/// </summary>
		void iRpcClient.cancelRequest()
		{
			ErrorCodes.throwForHR(m_cancelRequest(m_nativePointer));
		}

		/// <summary>
		/// Both the machine token and the request bodies below go to native code by readonly
		/// reference. Because of this, large structs are not copied at the call.
		/// </summary>
		void iRpcClient.anonEvaluation(in ServiceContract.Token machine, UInt32 packedVersion)
		{
			ErrorCodes.throwForHR(m_anonEvaluation(m_nativePointer, in machine, packedVersion));
		}

		/// <summary>
		/// A successful return only means the request was accepted; the reply comes later through a
		/// callback.
		/// </summary>
		void iRpcClient.issueLicense(in IssueLicenseRequest messageBody)
		{
			ErrorCodes.throwForHR(m_issueLicense(m_nativePointer, in messageBody));
		}

		void iRpcClient.authLink(in AuthLinkRequest messageBody)
		{
			ErrorCodes.throwForHR(m_authLink(m_nativePointer, in messageBody));
		}

		void iRpcClient.forgotPassword(in ForgotPasswordRequest messageBody)
		{
			ErrorCodes.throwForHR(m_forgotPassword(m_nativePointer, in messageBody));
		}

		void iRpcClient.newUser(in NewUserRequest messageBody)
		{
			ErrorCodes.throwForHR(m_newUser(m_nativePointer, in messageBody));
		}

		void iRpcClient.setDisplayName(in SetDisplayNameRequest messageBody)
		{
			ErrorCodes.throwForHR(m_setDisplayName(m_nativePointer, in messageBody));
		}

		void iRpcClient.signin(in SigninRequest messageBody)
		{
			ErrorCodes.throwForHR(m_signin(m_nativePointer, in messageBody));
		}

		void iRpcClient.refreshAccount(in RefreshAccountRequest messageBody)
		{
			ErrorCodes.throwForHR(m_refreshAccount(m_nativePointer, in messageBody));
		}

		void iRpcClient.signout(in SignoutRequest messageBody)
		{
			ErrorCodes.throwForHR(m_signout(m_nativePointer, in messageBody));
		}

		void iRpcClient.validateMail(in ValidateMailRequest messageBody)
		{
			ErrorCodes.throwForHR(m_validateMail(m_nativePointer, in messageBody));
		}

	}

	static class RpcClientMarshal
	{
		/// <summary>
		/// A zero pointer gives null; any other pointer gets a new proxy on each call.
		/// </summary>
		internal static iRpcClient toManaged(IntPtr nativePointer, Boolean attach)
		{
			if (nativePointer == IntPtr.Zero)
			{
				return null;
			}

			return iRpcClient_proxy.create(nativePointer, attach);
		}

		/// <summary>
		/// Only proxies from toManaged can go back to native code; any other managed implementation
		/// throws.
		/// </summary>
		internal static IntPtr toNative(iRpcClient obj, Boolean addRef)
		{
			if (obj == null)
			{
				return IntPtr.Zero;
			}

			if (obj is ComLight.RuntimeClass nativeObject)
			{
				// The reference that native code will release
				if (addRef)
					nativeObject.retainObject();
				return nativeObject.nativePointer;
			}

			throw new NotSupportedException("WhisperClient.iRpcClient doesn't support managed to native marshaling direction");
		}

		/// <summary>
		/// Interface ID passed to the proxy's RuntimeClass base.
		/// </summary>
		internal static readonly Guid s_iid = new Guid("8623f8ea-5b97-4562-83b8-dfd3d026e676");

	}
}
