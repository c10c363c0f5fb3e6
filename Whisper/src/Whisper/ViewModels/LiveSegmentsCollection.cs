using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using CollectionUtils;
using EngineCommon;
using Whisper.Capture;
using Whisper.Views;

namespace Whisper.ViewModels;

/// <summary>
/// Segments of live capture. The engine's batches are merged into the text of the session, and
/// a segment the engine extends is replaced in the list by a new item, which the view redraws.
/// </summary>
public abstract class LiveSegmentsCollection : INotifyPropertyChanged, iSegmentsCollection, iLiveTextObserver
{
	private readonly int maxOldSegments;
	/// <summary> Text of the current session </summary>
	private readonly LiveCaptureText captureText = new();
	/// <summary> Copy of one engine batch, reused for every call </summary>
	private readonly LiveCaptureText newText = new();
	/// <summary> The segment a batch of the same session may extend </summary>
	private LiveSegment? lastSegment;
	private SegmentViewPrefs? m_viewPrefs;

	protected LiveSegmentsCollection( int maxOldSegments )
	{
		this.maxOldSegments = maxOldSegments;
		segmentPrefsVm = new LiveSegmentPrefsVM( this );
	}

	protected abstract iLiveSegmentPrefs liveSegmentPrefs { get; }

	public ObservableCollection<LiveSegment> segments { get; } = new();

	public LiveSegmentPrefsVM segmentPrefsVm { get; }

	protected PropertyChangedEventHandler? propertyChangedHandler;

	public event PropertyChangedEventHandler? PropertyChanged
	{
		add => propertyChangedHandler += value;
		remove => propertyChangedHandler -= value;
	}

	protected virtual void raiseChanged( PropertyChangedEventHandler handler, PropertyChangedEventArgs pcea )
		=> handler( this, pcea );

	protected void raiseChanged( PropertyChangedEventArgs pcea )
	{
		if( propertyChangedHandler is PropertyChangedEventHandler handler )
			raiseChanged( handler, pcea );
	}

	/// <summary> Whether this is the thread the segments belong to </summary>
	protected virtual bool checkAccess() => true;

	protected virtual void addingNewSegment()
	{
	}

	/// <summary> Called by the engine's thread; the spans are only valid during the call, so they are copied </summary>
	public void onNewText( LiveCaptureSpans spans )
	{
		newText.clear();
		newText.add( spans );
		addNewSegments( newText );
	}

	/// <summary> Runs on the engine's thread and must be done with the batch when it returns </summary>
	internal virtual void addNewSegments( LiveCaptureText newSegments ) => addSegments( newSegments );

	internal virtual void addSegments( LiveCaptureText newSegments )
	{
		Debug.Assert( checkAccess() );
		captureText.add( newSegments.spans() );
		foreach( SegmentMetadata segment in newSegments.segments )
		{
			bool extended = lastSegment?.id == segment.id;
			lastSegment = new LiveSegment( this, captureText, segment.id );
			if( extended )
			{
				segments[ segments.Count - 1 ] = lastSegment;
				continue;
			}
			segments.Add( lastSegment );
			addingNewSegment();
			if( segments.Count > maxOldSegments )
				segments.RemoveAt( 0 );
		}
	}

	/// <summary> A new session starts a new text; the segments shown so far stay </summary>
	protected void clearCaptureText()
	{
		captureText.clear();
		lastSegment = null;
	}

	public void clear()
	{
		clearCaptureText();
		segments.Clear();
	}

	/// <summary> The text as shown, one line per segment </summary>
	public string collectFinalText()
	{
		StringBuilder sb = new StringBuilder();
		SegmentViewPrefs prefs = segmentViewPrefs;
		foreach( LiveSegment segment in segments )
		{
			string line = segment.visibleText( prefs ).Trim();
			if( line.Length != 0 )
				sb.AppendLine( line );
		}
		return sb.ToString();
	}

	public SegmentViewPrefs segmentViewPrefs => m_viewPrefs ??= liveSegmentPrefs.load();

	public event Action<iSegmentsCollection, SegmentViewPrefs>? viewPrefsUpdated;

	/// <summary> Saves the prefs and redraws the segments </summary>
	internal void setViewPrefs( SegmentViewPrefs viewPrefs )
	{
		if( viewPrefs == segmentViewPrefs )
			return;
		m_viewPrefs = viewPrefs;
		liveSegmentPrefs.save( in viewPrefs );
		viewPrefsUpdated?.Invoke( this, viewPrefs );
	}
}

/// <summary> One segment of live text, with a copy of its words </summary>
public sealed class LiveSegment : iTextSegmentVM
{
	private readonly LiveSegmentsCollection owner;
	internal readonly int id;
	private readonly string[] words;
	private readonly WordMetadata[] meta;

	internal LiveSegment( LiveSegmentsCollection owner, LiveCaptureText captureText, int id )
	{
		this.owner = owner;
		this.id = id;
		List<byte> text = new();
		List<int> wordIndex = new();
		List<WordMetadata> wordMeta = new();
		captureText.copySegment( id, text, wordIndex, wordMeta, out _ );
		words = new string[ wordMeta.Count ];
		for( int i = 0; i < words.Length; i++ )
			words[ i ] = Encoding.UTF8.GetString( text.span()[ wordIndex[ i ]..wordIndex[ i + 1 ] ] );
		meta = wordMeta.ToArray();
	}

	iSegmentsCollection iTextSegmentVM.owner => owner;

	int iTextSegmentVM.windowIndex => id;

	public string tooltip => meta.Length == 0 ? string.Empty : $"{time( meta[ 0 ].startText )} → {time( meta[ ^1 ].endText )}";

	/// <summary> Word times are in 10 ms units </summary>
	private static string time( int t ) => SharedUtils.printPrecise( TimeSpan.FromMilliseconds( t * 10.0 ) );

	/// <summary> Filtered-out words are only shown when the prefs ask for them </summary>
	private bool visible( int i, SegmentViewPrefs viewPrefs )
		=> meta[ i ].status == WordStatus.Good || viewPrefs.showFilteredOut;

	private static WordFormatting format( in WordMetadata meta, eWordHighlight wordHighlight )
	{
		bool strike = meta.status != WordStatus.Good;
		switch( wordHighlight )
		{
		case eWordHighlight.None:
			return new WordFormatting( strike );
		case eWordHighlight.ProbsText:
			return new WordFormatting( strike, meta.probabilityText );
		case eWordHighlight.ProbsTokens:
			return new WordFormatting( strike, meta.probabilityTokens );
		case eWordHighlight.VoiceText:
			return new WordFormatting( strike, meta.voiceText );
		case eWordHighlight.VoiceTokens:
			return new WordFormatting( strike, meta.voiceTokens );
		default:
			throw new ArgumentOutOfRangeException( nameof( wordHighlight ) );
		}
	}

	void iTextSegmentVM.makeText( InlineCollection coll, SegmentViewPrefs viewPrefs )
	{
		coll.Clear();
		for( int i = 0; i < words.Length; i++ )
		{
			if( !visible( i, viewPrefs ) )
				continue;
			WordFormatting fmt = format( in meta[ i ], viewPrefs.wordHighlight );
			Run run = new Run( words[ i ] );
			if( fmt.strike )
				run.TextDecorations = TextDecorations.Strikethrough;
			if( fmt.shouldHighlight )
				run.Background = ProbabilityBrushes.brush( fmt.highlight );
			coll.Add( run );
		}
	}

	void iTextSegmentVM.appendFormatted( iRichTextBuilder rb, SegmentViewPrefs viewPrefs )
	{
		using( RichTextParagraph paragraph = rb.openParagraph() )
		{
			for( int i = 0; i < words.Length; i++ )
			{
				if( visible( i, viewPrefs ) )
					paragraph.addWord( words[ i ], format( in meta[ i ], viewPrefs.wordHighlight ) );
			}
		}
	}

	internal string visibleText( SegmentViewPrefs viewPrefs )
	{
		StringBuilder sb = new StringBuilder();
		for( int i = 0; i < words.Length; i++ )
		{
			if( visible( i, viewPrefs ) )
				sb.Append( words[ i ] );
		}
		return sb.ToString();
	}
}
