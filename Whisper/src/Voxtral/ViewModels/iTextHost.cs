/*
 * Holds text view preferences and raises an event, passing itself, when they change.
 */
namespace Voxtral.ViewModels;

public interface iTextHost
	{
	TextViewPrefs segmentViewPrefs { get; }

	public event System.Action<iTextHost, TextViewPrefs> viewPrefsUpdated;
	}
