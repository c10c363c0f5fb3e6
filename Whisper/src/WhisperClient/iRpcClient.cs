/*
 * Request and callback interfaces for the account service. Each iRpcClient request method returns
 * nothing. iRpcClientEvents has a method of the same name for each request kind, taking the
 * matching response body, except refreshAccount, which reuses SigninResponse. Failures come back
 * through requestFailed or connectionFailed with an int code and a wide-string message.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using ComLight;

using static System.Runtime.InteropServices.UnmanagedType;

namespace WhisperClient;

[ComInterface ("8623f8ea-5b97-4562-83b8-dfd3d026e676", Exports.impl)]
public interface iRpcClient : IDisposable
	{
	void authLink (in AuthLinkRequest messageBody);
	void forgotPassword (in ForgotPasswordRequest messageBody);
	void newUser (in NewUserRequest messageBody);
	void setDisplayName (in SetDisplayNameRequest messageBody);
	void signin (in SigninRequest messageBody);
	void refreshAccount (in RefreshAccountRequest messageBody);
	void signout (in SignoutRequest messageBody);
	void validateMail (in ValidateMailRequest messageBody);

	void cancelRequest ();

	void anonEvaluation (in ServiceContract.Token machine, uint packedVersion);

	void issueLicense (in IssueLicenseRequest messageBody);
	}

[ComInterface ("4983506a-a286-4f8b-a196-21e28aafa0ec", Exports.callback)]
public interface iRpcClientEvents
	{
	void authLink (in AuthLinkResponse messageBody);
	void forgotPassword (in ForgotPasswordResponse messageBody);
	void newUser (in NewUserResponse messageBody);
	void setDisplayName (in SetDisplayNameResponse messageBody);
	void signin (in SigninResponse messageBody);
	void refreshAccount (in SigninResponse messageBody);
	void signout (in SignoutResponse messageBody);
	void validateMail (in ValidateMailResponse messageBody);

	/// <summary>
	/// Passes in the client instance through which requests are made.
	/// </summary>
	void connected (iRpcClient client);

	void requestFailed (int hr, [MarshalAs (LPWStr)] string message);
	void connectionFailed (int hr, [MarshalAs (LPWStr)] string message);

	/// <summary>
	/// ReadStream delivers the licence to managed code as a readable Stream.
	/// </summary>
	void licenceObtained ([ReadStream] Stream license);
	}
