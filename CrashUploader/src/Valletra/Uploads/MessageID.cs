using System;

namespace Valletra.Uploads;

/// <summary>
/// Message ids, written at byte 32 of every request and response in ToByteArray order.
/// </summary>
internal static class MessageID
{
	public static readonly Guid UploadRequest = new Guid("9dd6eea3-ca1d-49c5-a4a4-cbd1d3672367");
	public static readonly Guid UploadResponse = new Guid("289ab41c-86e9-4360-b98d-e1d5a93cc512");
	public static readonly Guid ChunkRequest = new Guid("00a6846e-9c72-47fe-9898-136a149298e1");
	public static readonly Guid ChunkResponse = new Guid("b5b3fb12-ca94-4d4c-8361-1c76f21e182c");
}
