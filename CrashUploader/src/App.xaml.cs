using System.Threading;
using System.Windows;

namespace CrashUploader;

public partial class App: Application
{
	/// <summary>
	/// Held while the process runs, so a second start finds it taken.
	/// </summary>
	private static Mutex? singleInstance;

	/// <summary>
	/// A second start asks the running window to come forward, and exits.
	/// </summary>
	private void app_Startup(object sender, StartupEventArgs e)
	{
		singleInstance = new Mutex(true, "CrashUploader-954a1f7e-7091-4b31-8cb3-9d6faa179a0e", out bool created);
		if(!created)
		{
			Messages.postRestoreMessage();
			Shutdown();
			return;
		}
		new MainWindow().Show();
	}
}
