/*
 * Contracts between an options window and its owner, which raises property changes and is told
 * when the options close.
 */
using System;

namespace Whisper.ViewModels;

public interface iOptionsOwner : System.ComponentModel.INotifyPropertyChanged
	{
	bool transcribeEnabled { get; }
	void optionsClosed ();
	}

public interface iOptionsWindow : IDisposable
	{
	OptionsModel currentOptions { get; }

	bool changedMade { get; }

	void saveCurrent ();

	void bringToFront ();
	}
