/*
 * Live session performance figures, plus an event raised when they update.
 */
namespace Voxtral.ViewModels;
public interface iLivePerformance
	{
	LiveSessionPerf liveSessionPerf { get; }
	public event System.Action livePerfUpdated;
	}
