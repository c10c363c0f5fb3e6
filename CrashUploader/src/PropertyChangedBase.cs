/*
 * Base for view models that raises PropertyChanged on a given dispatcher's thread, invoking
 * directly when already on it and queuing the call otherwise.
 */
using System.Windows.Threading;
using System.ComponentModel;

namespace CrashUploader;

public class PropertyChangedBase: INotifyPropertyChanged
{
	/// <summary>
	/// A null property name tells WPF bindings that every property changed; one shared instance is
	/// reused for that.
	/// </summary>
	private static readonly PropertyChangedEventArgs pceaAll = new PropertyChangedEventArgs(null);

	public event PropertyChangedEventHandler PropertyChanged;

	internal void notifyChanged(Dispatcher disp, PropertyChangedEventArgs pcea)
	{
		// Copying the event to a local keeps a handler list that can't turn null between the check
		// and the call.
		var ev = PropertyChanged;
		if(ev == null) return;
		// From another thread the event is queued with BeginInvoke and the caller doesn't wait for
		// it.
		if(disp.CheckAccess())
			ev.Invoke(this, pcea);
		else
			disp.BeginInvoke(ev, this, pcea);
	}

	internal void notifyChanged(Dispatcher disp, string propName = null)
	{
		var ev = PropertyChanged;
		if(ev == null) return;
		var pcea = string.IsNullOrEmpty(propName) ? pceaAll :
			new PropertyChangedEventArgs(propName);
		if(disp.CheckAccess())
			ev.Invoke(this, pcea);
		else
			disp.BeginInvoke(ev, this, pcea);
	}
}
