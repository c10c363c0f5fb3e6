/*
 * Connects a native file-progress source to the WPF UI thread. setSource can be called from any
 * thread: it retains the COM object, marshals to the timer's dispatcher, and swaps sources there,
 * disposing the one being replaced. While a source is set, a background-priority timer polls the
 * source's update sequence every 100 ms and raises updateRequested when it changes. Listeners then
 * check hasSource and call renderBitmap, which draws using the fixed colour set built in the
 * constructor.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using EngineCommon.Progress;

namespace Whisper.ViewModels
{
	public sealed class FileProgressVM
	{
		/// <summary>
		/// Polling period in milliseconds for the update sequence.
		/// </summary>
		private const int msUpdateFrequency = 100;
		private readonly DispatcherTimer timer;
		private readonly ProgressBitmapColours colours;
		private iFileProgress source;
		private readonly Action<iFileProgress> pfnSetSource;
		/// <summary>
		/// Resynchronised from the source each time a new source is set.
		/// </summary>
		private int version = -1;

		public FileProgressVM( Dispatcher dispatcher )
		{
			TimeSpan interval = TimeSpan.FromMilliseconds( msUpdateFrequency );

			timer = new DispatcherTimer( interval, DispatcherPriority.Background, 
				timer_Tick, dispatcher );
			// The callback overload of the DispatcherTimer constructor starts the timer, so it is
			// stopped until a source arrives.
			timer.Stop();
			// Cached delegate reused for each marshalled BeginInvoke call.
			pfnSetSource = setSourceImpl;

			// Colours are passed unchanged to every renderBitmap call.
			colours.voiceZero = 0xffffff;
			colours.voiceMax = 0x77ff8e;
			colours.completedVoiceZero = 0x84b28b;
			colours.completedVoiceMax = 0x06b025;
			colours.tokenZeroProb = 0xff8877;
			colours.tokenMaxProb = 0xaaffcc;
			colours.currentWindowBackground = 0x667700ff;
		}

		/// <param name="source"> May be null </param>
		public void setSource( iFileProgress source )
		{
			// we're called from multiple threads, including managed thread kept by managed Task,
			// so must prolongate source's life time until transcribe object was destroyed.
			if ( source != null )
				( (ComLight.RuntimeClass)source ).retainObject();

			// Calls from other threads are queued and return at once; the swap happens later on
			// the dispatcher thread.
			if ( !timer.Dispatcher.CheckAccess() )
			{
				timer.Dispatcher.BeginInvoke( pfnSetSource, source );
				return;
			}
			setSourceImpl( source );
		}
		/// <summary>
		/// Runs only on the dispatcher thread. Setting the same source again keeps it without
		/// disposing; setting null when nothing is set does nothing.
		/// </summary>
		private void setSourceImpl( iFileProgress source )
		{
			if ( source != null )
			{
				// do we need to destroy existing source?
				if ( source != this.source )
				{
					this.source?.Dispose(); // iFileProgress:iUnknown
				}
				this.source = source;

				// Raised before the version is synced, so listeners redraw for the new source
				// right away.
				updateRequested?.Invoke();

				// sync sequence
				version = source.getUpdateSequence();

				// ensure ticking
				if ( !timer.IsEnabled )
					timer.Start();
			}
			else
			if ( this.source != null ) // null
			{
				this.source.Dispose(); // iFileProgress:iUnknown
				this.source = null;

				// stop ticking
				if ( timer.IsEnabled )
					timer.Stop();

				updateRequested?.Invoke();
			}
		}

		/// <summary>
		/// Runs on the dispatcher thread, so it reads the same source field that setSourceImpl
		/// writes without a race.
		/// </summary>
		private void timer_Tick( object sender, EventArgs e )
		{
			if ( source == null )
				return;

			// version changed
			if ( source.getUpdateSequence() is int newVer && newVer != version )
			{
				// Storing the new value means one sequence change raises exactly one update.
				version = newVer;
				updateRequested?.Invoke();
			}
		}

		internal bool hasSource => source != null;

		/// <summary>
		/// Throws NullReferenceException when no source is set, so check hasSource first.
		/// </summary>
		internal unsafe void renderBitmap( IntPtr rdi, int width, int stride )
		{
			source.renderBitmap( rdi, width, stride, colours );
		}
		internal event Action updateRequested;
	}
}
