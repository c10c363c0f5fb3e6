namespace Whisper.ViewModels;

/// <summary>
/// How segments draw their words: the highlight mode, and whether filtered-out words are shown
/// struck out or hidden.
/// </summary>
public readonly record struct SegmentViewPrefs( eWordHighlight wordHighlight, bool showFilteredOut );
