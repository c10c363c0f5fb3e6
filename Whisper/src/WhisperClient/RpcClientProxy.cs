/*
 * Turns the callback-based native RPC client into a Task-based API. connect creates a proxy,
 * registers it with native code as the event sink, and returns a task; the connected or
 * connectionFailed callback completes that task. Each API method claims the single pending-request
 * slot, sends the request and returns the slot's task. A matching response callback completes the
 * task, and requestFailed or connectionFailed faults it. Interlocked.Exchange empties each shared
 * slot before it is completed. Because of this, the callbacks and Dispose complete each task at
 * most once. Only one request can be in flight at a time.
 */
using ComLight;
using EngineCommon;
using ServiceContract;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

#nullable enable

namespace WhisperClient
{
	public sealed class RpcClientProxy : iRpcClientEvents, IDisposable
	{
		/// <summary>
		/// Null until the connected callback arrives. Before that, an API call fails inside its try
		/// block with NullReferenceException, and the call frees the slot it claimed.
		/// </summary>
		iRpcClient? client;
		/// <summary>
		/// Set by the constructor, and cleared by whichever of connected, connectionFailed or
		/// Dispose runs first.
		/// </summary>
		TaskCompletionSource<RpcClientProxy>? tcsConnect;
		/// <summary>
		/// Holds at most one outstanding request; createRequest claims it, and the callbacks,
		/// dropRequest or Dispose free it.
		/// </summary>
		iPendingRequest? pending;

		#region Handle response from server

		/// <summary>
		/// The type argument must match the type that the request's createRequest call used, or the
		/// cast in completeRequest throws.
		/// </summary>
		void iRpcClientEvents.authLink(in AuthLinkResponse resp)
		{
			completeRequest<AuthLinkResponse>(in resp);
		}

		void iRpcClientEvents.forgotPassword(in ForgotPasswordResponse resp)
		{
			completeRequest<ForgotPasswordResponse>(in resp);
		}

		void iRpcClientEvents.newUser(in NewUserResponse resp)
		{
			completeRequest<NewUserResponse>(in resp);
		}

		void iRpcClientEvents.setDisplayName(in SetDisplayNameResponse resp)
		{
			completeRequest<SetDisplayNameResponse>(in resp);
		}

		void iRpcClientEvents.signin(in SigninResponse resp)
		{
			completeRequest<SigninResponse>(in resp);
		}

		void iRpcClientEvents.refreshAccount(in SigninResponse resp)
		{
			completeRequest<SigninResponse>(in resp);
		}

		void iRpcClientEvents.signout(in SignoutResponse resp)
		{
			completeRequest<SignoutResponse>(in resp);
		}

		void iRpcClientEvents.validateMail(in ValidateMailResponse resp)
		{
			completeRequest<ValidateMailResponse>(in resp);
		}

		#endregion

		#region API

		public Task<AuthLinkResponse> authLink(Guid session, Token machineId, String machineName)
		{
			var client = this.client!;
			var packet = new AuthLinkRequest {
				session = session,
				machineId = machineId,
				machineName= machineName,
			};

			// The slot is claimed before sending, so a response that arrives during or right after
			// the native call finds the slot already filled.
			var task = createRequest<AuthLinkResponse>();
			try
			{
				client.authLink(in packet);
			}
			catch
			{
				// The request never went out, so the slot is freed and the next call is not
				// blocked by an orphaned request.
				dropRequest();
				throw;
			}
			return task;
		}

		public Task<ForgotPasswordResponse> forgotPassword(String mail)
		{
			var client = this.client!;
			var packet = new ForgotPasswordRequest {
				mail = mail,
			};

			var task = createRequest<ForgotPasswordResponse>();
			try
			{
				client.forgotPassword(in packet);
			}
			catch
			{
				dropRequest();
				throw;
			}
			return task;
		}

		public Task<NewUserResponse> newUser(String mail, String displayName, String password)
		{
			var client = this.client!;
			var packet = new NewUserRequest {
				mail = mail,
				displayName = displayName,
				password= password,
			};

			var task = createRequest<NewUserResponse>();
			try
			{
				client.newUser(in packet);
			}
			catch
			{
				dropRequest();
				throw;
			}
			return task;
		}

		public Task<SetDisplayNameResponse> setDisplayName(Guid session, String displayName)
		{
			var client = this.client!;
			var packet = new SetDisplayNameRequest {
				session = session,
				displayName = displayName,
			};

			var task = createRequest<SetDisplayNameResponse>();
			try
			{
				client.setDisplayName(in packet);
			}
			catch
			{
				dropRequest();
				throw;
			}
			return task;
		}

		public Task<SigninResponse> signin(String mail, String password, Token machine, UInt32 clientVersion)
		{
			var client = this.client!;
			var packet = new SigninRequest {
				mail = mail,
				password = password,
				machine = machine,
				clientVersion = clientVersion,
			};

			var task = createRequest<SigninResponse>();
			try
			{
				client.signin(in packet);
			}
			catch
			{
				dropRequest();
				throw;
			}
			return task;
		}

		public Task<SigninResponse> refreshAccount(Guid session, Token machine)
		{
			var client = this.client!;
			var packet = new RefreshAccountRequest {
				session = session,
				machine = machine,
			};

			// refreshAccount waits for a SigninResponse, matching the type of its event callback.
			var task = createRequest<SigninResponse>();
			try
			{
				client.refreshAccount(in packet);
			}
			catch
			{
				dropRequest();
				throw;
			}
			return task;
		}

		public Task<SignoutResponse> signout(Guid session)
		{
			var client = this.client!;
			var packet = new SignoutRequest {
				session = session,
			};

			var task = createRequest<SignoutResponse>();
			try
			{
				client.signout(in packet);
			}
			catch
			{
				dropRequest();
				throw;
			}
			return task;
		}

		public Task<ValidateMailResponse> validateMail(Guid session)
		{
			var client = this.client!;
			var packet = new ValidateMailRequest {
				session = session,
			};

			var task = createRequest<ValidateMailResponse>();
			try
			{
				client.validateMail(in packet);
			}
			catch
			{
				dropRequest();
				throw;
			}
			return task;
		}

		#endregion

		/// <summary>
		/// A message produces a COMException carrying hr. Without a message, GetExceptionForHR maps
		/// hr, but it returns null for success codes. So hr 0 with no message gives an
		/// ApplicationException.
		/// </summary>
		static Exception makeException(Int32 hr, String? message)
		{
			if (message != null)
			{
				return new COMException(message, hr);
			}
			else
			{
				return Marshal.GetExceptionForHR(hr) ?? new ApplicationException();
			}
		}

		#region iRpcClientEvents implementation

		void iRpcClientEvents.connected(iRpcClient client)
		{
			// The client is stored before the task completes, so continuations of the connect task
			// can already use the API.
			this.client = client;
			var lastSeen = Interlocked.Exchange(ref tcsConnect, null);
			lastSeen?.TrySetResult(this);
		}

		void iRpcClientEvents.requestFailed(Int32 hr, String? message)
		{
			// Requests of any result type fail the same way, through the untyped iPendingRequest
			// interface.
			var pending = Interlocked.Exchange(ref this.pending, null);
			pending?.failed(hr, message);
		}

		/// <summary>
		/// A connect that has not finished takes priority. Otherwise the in-flight request fails,
		/// and with neither present the event is ignored.
		/// </summary>
		void iRpcClientEvents.connectionFailed(Int32 hr, String? message)
		{
			// Can fail either during connect phase
			var lastSeen = Interlocked.Exchange(ref tcsConnect, null);
			if (lastSeen != null)
			{
				// The exchange above removed the source from the field, so no other path can
				// complete it, and SetException cannot hit an already completed task.
				lastSeen.SetException(makeException(hr, message));
				return;
			}

			// Or during a pending request that is currently in flight
			var pending = Interlocked.Exchange(ref this.pending, null);
			if (pending != null)
			{
				pending.failed(hr, message);
				return;
			}
		}

		/// <summary>
		/// The license is copied in full into a byte array. That array completes the Byte[] request
		/// started by anonEvaluation or issueLicense.
		/// </summary>
		void iRpcClientEvents.licenceObtained(Stream license)
		{
			Byte[] bytes;

			using (var ms = new MemoryStream())
			{
				license.CopyTo(ms);
				bytes = ms.ToArray();
			}

			completeRequest(in bytes);
		}

		#endregion

		#region pending requests management client-side

		/// <summary>
		/// A non-generic view of the slot, so the failure and cancel paths work without knowing the
		/// result type.
		/// </summary>
		interface iPendingRequest
		{
			void failed(Int32 hr, String? message);
			void cancel();
		}

		sealed class PendingRequest<T> : iPendingRequest
		{
			readonly TaskCompletionSource<T> tcs = new TaskCompletionSource<T>();

			public Task<T> task => tcs.Task;

			/// <summary>
			/// TrySet methods are used, so completing a task that is already finished is ignored
			/// instead of throwing.
			/// </summary>
			void iPendingRequest.failed(Int32 hr, String? message)
			{
				// 'hr' is an HRESULT, but RPC errors are non-standard and it seems we must call marshal.GetExceptionForHR() to get the appropriate exception,
				// so that we can use that in the Task.

				tcs.TrySetException(makeException(hr, message));
			}

			void iPendingRequest.cancel()
			{
				tcs.TrySetCanceled();
			}

			public void setResult(in T res)
			{
				tcs.TrySetResult(res);
			}
		}

		/// <summary>
		/// The slot is emptied before the result is set. If no request is waiting, an
		/// ApplicationException is thrown to the callback and returned to native code as its
		/// HRESULT.
		/// </summary>
		void completeRequest<T>(in T obj)
		{
			var pending = Interlocked.Exchange(ref this.pending, null);
			if (pending == null)
			{
				throw new ApplicationException(); // Shouldn't happen
			}

			((PendingRequest<T>)pending).setResult(in obj);
		}

		/// <summary>
		/// Frees the slot of a request whose call threw, so the request never went out and the next
		/// one can be made.
		/// </summary>
		void dropRequest()
		{
			Interlocked.Exchange(ref pending, null);
		}

		Task<T> createRequest<T>()
		{
			var request = new PendingRequest<T>();

			// The new request is installed only if the slot is empty. For example, calling signin
			// while a forgotPassword request is pending throws, and leaves the forgotPassword
			// request in place.
			var race = Interlocked.CompareExchange(ref pending, request, null);
			if (race != null)
			{
				throw new InvalidOperationException("Another request is in flight");
			}

			return request.task;
		}

		#endregion

		/// <summary>
		/// Private, so instances only come from connect, which always starts with an unfinished
		/// connect task.
		/// </summary>
		RpcClientProxy()
		{
			tcsConnect = new TaskCompletionSource<RpcClientProxy>();
		}

		/// <summary>
		/// The managed tasks are canceled first. After that, any native request is canceled and the
		/// client released, so awaiting code never waits on a client that is gone.
		/// </summary>
		public void Dispose()
		{
			var tcsConnect = Interlocked.Exchange(ref this.tcsConnect, null);
			tcsConnect?.TrySetCanceled();

			var pending = Interlocked.Exchange(ref this.pending, null);
			pending?.cancel();

			client?.cancelRequest();
			client?.Dispose();
		}

		/// <summary>
		/// The reply to anonEvaluation arrives as raw license bytes through licenceObtained.
		/// </summary>
		public Task<Byte[]> anonEvaluation(in Token machine, UInt32 packedVersion)
		{
			var client = this.client!;
			var task = createRequest<Byte[]>();
			try
			{
				client.anonEvaluation(in machine, packedVersion);
			}
			catch
			{
				dropRequest();
				throw;
			}
			return task;
		}

		public Task<Byte[]> issueLicense(in IssueLicenseRequest body)
		{
			var client = this.client!;
			var task = createRequest<Byte[]>();
			try
			{
				client.issueLicense(in body);
			}
			catch
			{
				dropRequest();
				throw;
			}
			return task;
		}

		/// <summary>
		/// The proxy is passed to native code with addRef true. The timeout value goes to
		/// connectToServer unchanged.
		/// </summary>
		public static Task<RpcClientProxy> connect(iEngineFactory factory, String host, Int32 timeout)
		{
			var client = new RpcClientProxy();
			// The task is read before connecting, because a callback during connectToServer can
			// already set the field to null.
			var task = client.tcsConnect!.Task;

			IntPtr ptr = RpcClientEventsMarshal.toNative(client, true);
			factory.connectToServer(host, ptr, timeout);

			return task;
		}
	}
}
