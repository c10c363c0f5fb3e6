/*
 * Collects capture devices from native code: resize allocates the array, and setItem then fills it
 * by index.
 */
namespace EngineCommon.Audio
{
	public sealed class CaptureSink : iCaptureDeviceSink
	{
		// fill theses in
		public CaptureDevice[] arr;

		void iCaptureDeviceSink.resize(int count)
		{
			arr = new CaptureDevice[count];
		}
		void iCaptureDeviceSink.setItem(int idx, in CaptureDevice dev)
		{
			arr[idx] = dev;
		}
	}
}
