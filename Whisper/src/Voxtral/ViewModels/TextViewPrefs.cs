namespace Voxtral.ViewModels;

/// <summary>
/// How segments draw their words.
/// </summary>
public readonly record struct TextViewPrefs( eWordHighlight wordHighlight );
