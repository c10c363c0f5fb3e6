using EngineCommon.Audio;

namespace EngineCommon
{
	/// <summary> A capture device as the options views list it </summary>
	public sealed class CaptureSourceItem
	{
		public AudioCaptureBackend backend { get; }
		public string endpoint { get; }
		public CaptureDeviceRole role { get; }
		readonly string displayName;

		public CaptureSourceItem(in CaptureDevice device)
		{
			backend = device.backend;
			endpoint = device.endpoint;
			role = device.role;
			displayName = device.displayName;
		}

		public override string ToString() => displayName;
	}
}
