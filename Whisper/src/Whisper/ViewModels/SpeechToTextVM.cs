/*
 * Contracts for chat sessions, live text observers, and a token filter source that adds update and
 * reset to iLiveTokensFilter.
 */
using System;
using System.Threading.Tasks;

using Microsoft.Win32;

using EngineCommon;
using EngineCommon.Audio;
using Dispatch = System.Windows.Threading.Dispatcher;

using System.Buffers.Text;
using System.Diagnostics.Eventing.Reader;
using Whisper.Capture;

namespace Whisper.ViewModels;

public interface iChatSession : IDisposable
	{
	bool speechToText ();

	Task task { get; }
	}

public interface iLiveTextObserver
	{
	void onNewText (LiveCaptureSpans spans);
	}

/// <summary>
/// Because it extends iLiveTokensFilter, a source can also answer getFilters calls from native
/// code.
/// </summary>
public interface iLiveTokensFilterSource : iLiveTokensFilter
	{
	void update (in LiveTokensFilters filters);

	LiveTokensFilters reset ();
	}
