/*
 * Result of checking whether a stored upload file can be resumed: Continue carries the SHA-512 of
 * that stored file, while Restart and Cancel carry no hash.
 */
namespace CrashUploader;

internal enum eResumeStatus: byte
{
	Continue,
	Restart,
	Cancel,
}

internal readonly struct ResumeStatus
{
	public readonly eResumeStatus status;
	/// name of stored upload file to resume;
	public readonly HashSum? name;

	/// <summary>
	/// Only this factory sets name, so callers must check status before reading it.
	/// </summary>
	public static ResumeStatus continueUpload(HashSum sha)
		=> new ResumeStatus(eResumeStatus.Continue, sha);
	public static ResumeStatus restart()
		=> new ResumeStatus(eResumeStatus.Restart, null);
	public static ResumeStatus cancel()
		=> new ResumeStatus(eResumeStatus.Cancel, null);

	private ResumeStatus(eResumeStatus status, HashSum? name)
	{
		this.name = name;
		this.status = status;
	}
}
