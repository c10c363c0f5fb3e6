namespace Valletra.Uploads;

internal static class UploaderProto
{
	/// <summary>
	/// 2 MiB is the starting chunk size; timeouts halve it down to minChunkSize.
	/// </summary>
	public const int maxChunk = 2 * 1024 * 1024;
	/// <summary>
	/// Request and response sizes are in bytes.
	/// </summary>
	internal const int uploadRequest = 136;
	internal const int uploadResponseHeader = 58;
	internal const int chunkRequestHeader = 124;
	/// <summary>
	/// 32-byte hash, ChunkResponse id, int64 offset the server has stored; negative means refused.
	/// </summary>
	internal const int chunkResponse = 56;
}
