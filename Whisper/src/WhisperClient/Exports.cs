/*
 * ComLight marshal directions used by iRpcClient (impl) and iRpcClientEvents (callback).
 */
using ComLight;

namespace WhisperClient;

static class Exports
	{
	public const eMarshalDirection impl = eMarshalDirection.ToManaged;
	public const eMarshalDirection callback = eMarshalDirection.ToNative;
	}
