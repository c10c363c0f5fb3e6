using System.Runtime.CompilerServices;
using EngineCommon.ViewModels;
using Whisper.Capture;

namespace Whisper.ViewModels;

/// <summary>
/// Check boxes and thresholds of one set of word filters; with a source, every change is written
/// back to it.
/// </summary>
public sealed class LiveTokensFilterVM : PropertyChangedBase, iLiveTokensFilter
{
	private readonly iLiveTokensFilterSource? source;

	public LiveTokensFilterVM( iLiveTokensFilterSource source )
	{
		this.source = source;
		apply( source.getFilters() );
	}

	public LiveTokensFilterVM( in LiveTokensFilters filters )
	{
		apply( filters );
	}

	public bool zeroDuration { get => m_zeroDuration; set => change( ref m_zeroDuration, value ); }

	public bool textProbability { get => m_textProbability; set => change( ref m_textProbability, value ); }
	public float textProbabilityThreshold { get => m_textProbabilityThreshold; set => change( ref m_textProbabilityThreshold, value ); }

	public bool tokenProbability { get => m_tokenProbability; set => change( ref m_tokenProbability, value ); }
	public float tokenProbabilityThreshold { get => m_tokenProbabilityThreshold; set => change( ref m_tokenProbabilityThreshold, value ); }

	public bool textVad { get => m_textVad; set => change( ref m_textVad, value ); }
	public float textVadThreshold { get => m_textVadThreshold; set => change( ref m_textVadThreshold, value ); }

	public bool tokenVad { get => m_tokenVad; set => change( ref m_tokenVad, value ); }
	public float tokenVadThreshold { get => m_tokenVadThreshold; set => change( ref m_tokenVadThreshold, value ); }

	/// <summary>
	/// Thresholds of unchecked filters are left out.
	/// </summary>
	public LiveTokensFilters getFilters() => new LiveTokensFilters( m_zeroDuration,
		m_textProbability ? m_textProbabilityThreshold : null,
		m_tokenProbability ? m_tokenProbabilityThreshold : null,
		m_textVad ? m_textVadThreshold : null,
		m_tokenVad ? m_tokenVadThreshold : null );

	/// <summary>
	/// Back to the source's defaults, or to the built-in ones without a source.
	/// </summary>
	public void reset() => reset( source?.reset() ?? LiveTokensFilters.defaults() );

	public void reset( LiveTokensFilters filters )
	{
		apply( filters );
		Refresh();
	}

	/// <summary>
	/// A filter that is off keeps the threshold shown before, so checking it again restores it.
	/// </summary>
	private void apply( in LiveTokensFilters filters )
	{
		m_zeroDuration = filters.zeroDuration;
		apply( filters.textProbability, ref m_textProbability, ref m_textProbabilityThreshold );
		apply( filters.tokenProbability, ref m_tokenProbability, ref m_tokenProbabilityThreshold );
		apply( filters.textVad, ref m_textVad, ref m_textVadThreshold );
		apply( filters.tokenVad, ref m_tokenVad, ref m_tokenVadThreshold );
	}

	private static void apply( float? value, ref bool enabled, ref float threshold )
	{
		enabled = value.HasValue;
		if( value is float f )
			threshold = f;
	}

	private void change<T>( ref T field, T value, [CallerMemberName] string? name = null )
	{
		field = value;
		NotifyOfPropertyChange( name );
		source?.update( getFilters() );
	}

	private bool m_zeroDuration, m_textProbability, m_tokenProbability, m_textVad, m_tokenVad;
	private float m_textProbabilityThreshold, m_tokenProbabilityThreshold, m_textVadThreshold, m_tokenVadThreshold;
}
