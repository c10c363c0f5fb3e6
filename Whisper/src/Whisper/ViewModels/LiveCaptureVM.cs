using EngineCommon.ViewModels;
using EngineCommon.Views;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Threading;
using Whisper.Capture;

namespace Whisper.ViewModels;

/// <summary>
/// Live capture view model that marshals session callbacks, segment updates and property changes
/// onto the UI dispatcher; only one session may run at a time.
/// </summary>
public sealed class LiveCaptureVM : LiveCaptureSink
	{
	private readonly Dispatcher dispatcher;
	private readonly Action<LiveCaptureText> pfnNewSegments;
	protected override iLiveSegmentPrefs liveSegmentPrefs { get; } = new LiveSegmentPrefs();

	public LiveCaptureVM(Dispatcher dispatcher, iLiveTokensFilter filters, int maxOldSegments = 65536) : base(filters, maxOldSegments)
		{
		this.dispatcher = dispatcher;
		// Cached so each cross-thread call reuses one delegate instead of allocating a new one.
		pfnNewSegments = addSegments;
		}

	public iLiveCaptureSession startCapture(iWhisperTranscribe whisper, CaptureOptions options, object? debugEventSink)
		{
		// This method is NOT threadsafe (, though it doesn't need to be for practical purposes)
		if (captureRunning) throw new InvalidOperationException ("Another session is already running");

		// Lazy creation of VAD bar (needs dispatcher, so do that here rather than in constructor)
		if (voiceActivityStatus == null) {
			voiceActivityStatus = new VoiceActivityStatusVM (dispatcher, 64);
			notifyChange (nameof (voiceActivityStatus));
			}

		// Sink must be created before we return (so caller can invoke Dispose if it needs to abort)
		var sink = new Sink (this, voiceActivityStatus!);
		// Runs after the sink exists, so a caller that receives the sink can always Dispose it to
		// abort.
		sessionStarting ();

		// Pick up the live indicator created by the sink
		liveIndicator = sink.createLiveIndicator (dispatcher, 750);
		// Raised before the session starts, so the UI can bind to the indicator before any voice
		// activity updates arrive.
		notifyChange (nameof (liveIndicator));

		// Start session (could race with Dispose() call, but that should be OK)
		sink.start (whisper, options);

		// Arrange for pending state changes to propagate
		handleSession (sink.task);

		// Returned while the session may still be running; disposing it only requests cancellation
		// through shouldCancel.
		return sink;
		}

	// Handle callbacks for (possibly blocking) background start/stop session
	private async void handleSession (Task task)
		{
		// Async void, so exceptions cannot reach the caller; the catch below swallows them and the
		// finally always resets state.
		try {
			captureRunning = true;
			notifyChange (nameof (captureRunning));
			onCaptureRunning? .Invoke (true);
			// Without this yield, notifications could fire synchronously inside startCapture
			// before it returns the sink.
			await Task.Delay (10);			// Ensure startCapture() has returned before we start notifying changes
			await task;
			}
		catch {
			// If session fails to start / terminates with an exception, there's not much we can do
			}
		finally {
			captureRunning = false;
			// Runs before the running event and indicator reset, so the base class finishes the
			// session before listeners see it stop.
			sessionCompleted();
			onCaptureRunning? .Invoke (false);
			liveIndicator? .resetToIdle();
			liveIndicator = null;
			notifyChange (nameof (captureRunning));
			notifyChange (nameof (liveIndicator));
			voiceActivityStatus? .resetToIdle();
			}
		}

	public bool captureRunning { get; private set; } = false;
	public VoiceActivityStatusVM? voiceActivityStatus { get; private set; }
	public event Action<bool>? onCaptureRunning;
	public event Action? onUpdateBegin;
	public event Action? onUpdateEnd;

	internal override void addNewSegments (LiveCaptureText newSegments)
		{
		// Native capture calls this from a worker thread. Invoke blocks that thread until the UI
		// has applied the segments, which keeps them in order.
		if (!dispatcher.CheckAccess()) {
			dispatcher.Invoke (pfnNewSegments, newSegments);
			return;
			}

		addSegments (newSegments);
		}

	internal override void addSegments (LiveCaptureText newSegments)
		{
		// Begin and end bracket the base update so listeners can batch UI work, for example
		// scrolling.
		onUpdateBegin? .Invoke();
		base.addSegments (newSegments);
		onUpdateEnd? .Invoke();
		}

	protected override void raiseChanged (PropertyChangedEventHandler handler, PropertyChangedEventArgs pcea)
		{
		if (!dispatcher.CheckAccess()) {
			// Posted asynchronously so a background thread is never blocked waiting for property
			// notifications.
			dispatcher.BeginInvoke (handler, this, pcea);
			return;
			}

		base.raiseChanged (handler, pcea);
		}

	private void notifyChange (string propertyName)
		{
		// With no subscribers, no event args are allocated.
		if (propertyChangedHandler == null) return;     // Avoid object creation overhead

		var pcea = new PropertyChangedEventArgs (propertyName);
		raiseChanged (pcea);
		}

	protected override bool checkAccess() => dispatcher.CheckAccess();

	public LiveIndicatorVM? liveIndicator { get; private set; }

	protected override void addingNewSegment()
		{
		SegmentAutoScroll.addingItem (this);
		}

	/// <summary>
	/// Forwards capture callbacks to the owner, adds indicator and VAD updates, and exposes
	/// cancellation through Dispose.
	/// </summary>
	private class Sink : iCaptureSink, iLiveCaptureSession, IDisposable		// Simple 'proxy' that adds liveIndicator updates
		{
		/// <summary>
		/// Throws if read before start(); startCapture reads it only after calling start.
		/// </summary>
		public Task task => m_task ?? throw new ApplicationException();
		private readonly iCaptureSink owner;
		private LiveIndicatorVM? liveIndicator;
		private readonly VoiceActivityStatusVM? vad;
		private Task? m_task;             // Task that asynchronously pumps capture session
		/// <summary>
		/// Volatile because the capture thread polls it while Dispose sets it from another thread.
		/// </summary>
		private volatile bool m_cancel = false;

		public Sink (iCaptureSink owner, VoiceActivityStatusVM vad)
			{
			this.owner = owner;
			this.vad = vad;
			}

		public void start (iWhisperTranscribe whisper, CaptureOptions options)
			{
			// captureAudio blocks for the whole session, so it runs on a pool thread.
			m_task = Task.Run (() =>
				{
				whisper.captureAudio (in options, this);
				});
			}

		bool iCaptureSink.shouldCancel() => m_cancel || owner.shouldCancel();           // Fetched by native code
		void iCaptureSink.onNewText (in LiveCapturePointers lcp) => owner.onNewText (in lcp);
		void iCaptureSink.onVoiceActivity (ulong bitmap)
			{
			liveIndicator? .postUpdate();
			vad? .onVoiceActivity (bitmap);
			}

		public void Dispose() => m_cancel = true;

		public LiveIndicatorVM createLiveIndicator (Dispatcher dispatcher, int msBlinkFrequency = 750)
			{
			var indicator = new LiveIndicatorVM (dispatcher, msBlinkFrequency);
			liveIndicator = indicator;
			return indicator;
			}
		void iCaptureSink.latencyInfo (in LatencyInfo info) => owner.latencyInfo (in info);
		void iCaptureSink.gpuUtilisation (float percentage)=> owner.gpuUtilisation (percentage);
		void iCaptureSink.transcribeTime (long ticks) => owner.transcribeTime (ticks);

		iLiveTokensFilter iCaptureSink.liveFilter() => owner.liveFilter();
		}
	}
