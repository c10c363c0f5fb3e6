using System.Windows;

namespace EngineCommon.Views
{
	/// <summary> Base class for all windows to get a consistent regularity </summary>
	public abstract class WindowBase : Window
	{
		public WindowBase()
		{
			// Throws if the application resources have no "windowStyle" entry.
			this.Style = (Style)Application.Current.FindResource("windowStyle");
		}
	}
}
