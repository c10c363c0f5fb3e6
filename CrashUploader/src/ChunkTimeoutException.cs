using System;

namespace CrashUploader;

/// <summary>
/// A chunk request got no answer within the chunk timeout.
/// </summary>
internal sealed class ChunkTimeoutException: Exception
{
	public ChunkTimeoutException():
		base("The upload server did not answer a chunk in time")
	{
	}
}
