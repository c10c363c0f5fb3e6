/*
 * Shows a compact live summary of transcribed duration, lost count, latency and GPU load, read
 * from an iLivePerformance found in the DataContext. The control subscribes to that model's
 * livePerfUpdated event whenever the DataContext changes and refreshes on each update. Latency is
 * rewritten every time, while the other fields are rewritten only when their value differs from
 * the cached one. Latency labels from 0.0s to 3.1s are formatted once per control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Voxtral.ViewModels;
using Whisper.Views;

namespace Voxtral.Views;

// User control for compact Voxtral live performance metrics
public partial class LivePerfSummaryView : UserControl
{
	// Control state
	readonly GpuUsageBrushConverter gpuBrushes;
	iLivePerformance? viewModel;
	/// <summary>
	/// These sentinels make the first refresh after construction or resetValues write every field,
	/// unless the model reports exactly these values.
	/// </summary>
	uint cachedLost = uint.MaxValue;
	uint cachedTranscribed = uint.MaxValue;
	float cachedGpuValue = -1f;
	const string idleGpuText = "GPU load: idle";

	// Latency strings: 0.0s to 3.1s, indexed by tenths of a second
	readonly string[] latencyStrings;

	// Construction
	public LivePerfSummaryView()
	{
		InitializeComponent();
		gpuBrushes = (GpuUsageBrushConverter)FindResource( "convertGpuUsageBrush" );
		latencyStrings = cacheLatencyStrings();
		DataContextChanged += control_dataContextChanged;
		refreshValues();
	}
	void control_dataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
	{
		var newDataContext = e.NewValue as iLivePerformance;
		// A matching reference, including both being null, returns early so the handler is never
		// attached twice.
		if( newDataContext == viewModel )
			return;  // Nothing changed

		// The old model is unhooked before the new one is hooked, so updates from the old model
		// stop reaching this control.
		if( viewModel != null )
			viewModel.livePerfUpdated -= refreshValues;

		viewModel = newDataContext;
		if( newDataContext != null )
			newDataContext.livePerfUpdated += refreshValues;

		refreshValues();
	}
	static string[] cacheLatencyStrings()
	{
		// Thirty-two entries cover indices 0 to 31, that is "0.0s" to "3.1s".
		var ss = new string[ 32 ];
		for( int i = 0; i < ss.Length; ++i )
			ss[ i ] = printLatency( i );
		return ss;
	}
	static string printLatency( int idx ) => string.Format( "{0:F1}s", ( double )idx / 10d );
	/// <summary>
	/// Rounds up to the next tenth; for example, 0.23 s gives Ceiling(2.3) = 3 and prints "0.3s". A
	/// value of 5 s gives index 50, which lies past the cache and is formatted on the fly.
	/// </summary>
	string getLatencyString( float seconds ) =>
		getLatencyString( ( int )Math.Ceiling( 10 * seconds ) );
	string getLatencyString( int idx ) =>
		idx < latencyStrings.Length ? latencyStrings[ idx ] : printLatency( idx );

	// Update the display value
	void refreshValues()
	{
		// Validate
		if( viewModel == null ) {
			// Placeholder blanks
			resetValues();
			return;
		}

		// Recache non-changing info
		var perf = viewModel.liveSessionPerf;
		if( perf.transcribed != cachedTranscribed )
		{
			cachedTranscribed = perf.transcribed;
			// Each unit is converted as 800000 ticks, which is 80 ms, so 25 units print as 2
			// seconds.
			TimeSpan value = TimeSpan.FromTicks( 800000L * perf.transcribed );
			transcribed.Text = EngineCommon.SharedUtils.print( value );
		}
		if( perf.lost != cachedLost )
		{
			cachedLost = perf.lost;
			lost.Text = perf.lost.ToString();
		}
		latency.Text = getLatencyString( perf.latency );
		// An exact float comparison is used here; the -1 sentinel forces the first write.
		if( perf.gpuUtilisation != cachedGpuValue )
		{
			cachedGpuValue = perf.gpuUtilisation;
			gpuLoad.Text = "GPU load: " + GpuUsageTextConverter.convert( perf.gpuUtilisation );
			gpuLoad.Background = gpuBrushes.convert( perf.gpuUtilisation );
		}
	}
	void resetValues()
	{
		transcribed.Text = "n/a";
		lost.Text = "0";
		latency.Text = "n/a";
		gpuLoad.Text = idleGpuText;
		gpuLoad.Background = Brushes.Transparent;
		cachedLost = uint.MaxValue;
		cachedTranscribed = uint.MaxValue;
		cachedGpuValue = -1;
	}

	// XAML properties
	public double fontSize { get => textBlock.FontSize; set => textBlock.FontSize = value; }
}
