using System;
using System.Windows;

namespace TranscribeFile;

public partial class App: Application
{
	/// <summary>
	/// The engine library is checked and started before the main window, whose title tells the
	/// licence. In this class a bare Startup is Application's event, hence the full name.
	/// </summary>
	private void app_Startup(object sender, StartupEventArgs e)
	{
		try
		{
			EngineCommon.Startup.onStartup(e);
		}
		catch (Exception ex)
		{
			EngineCommon.Startup.handleException(ex);
		}
		new MainWindow().Show();
	}
}
