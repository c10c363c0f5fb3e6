using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EngineCommon.ViewModels
{
	/// <summary>
	/// Raises PropertyChanged at once on the calling thread.
	/// </summary>
	public class PropertyChangedBase: INotifyPropertyChanged
	{
		/// <summary>
		/// An empty property name tells WPF that every property changed.
		/// </summary>
		static readonly PropertyChangedEventArgs pceaAll = new PropertyChangedEventArgs(string.Empty);

		public event PropertyChangedEventHandler? PropertyChanged;

		public void Notify(PropertyChangedEventArgs e)
		{
			PropertyChanged?.Invoke(this, e);
		}

		public void NotifyOfPropertyChange([CallerMemberName] string? propertyName = null)
		{
			Notify(new PropertyChangedEventArgs(propertyName));
		}

		public void Refresh()
		{
			Notify(pceaAll);
		}
	}
}
