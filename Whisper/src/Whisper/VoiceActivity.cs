/*
 * Voice activity settings and per-window and per-word status enums, each with display
 * descriptions.
 */
using System;
using System.ComponentModel;

namespace Whisper;

public enum VadMode : byte
	{
	[Description ("Balanced")] Quality = 0,
	[Description ("Low bitrate")] LowBitrate = 1,
	[Description ("Aggressive")] Aggressive = 2,
	[Description ("Very aggressive")] VeryAggressive = 3,
	}

/// <summary>
/// Members start at 1, so the default value zero names no member.
/// </summary>
public enum VoiceActivityWindow : byte
	{
	[Description ("Maximum")] Maximum = 1,
	[Description ("Interpolate")] StepIntegral = 2,
	}

/// <summary>
/// Values rise in order from Empty through NoVoice, NoSpeech and FilteredSpeech to Speech at 4.
/// </summary>
public enum WindowStatus : byte
	{
	[Description ("Empty state")] Empty = 0,
	[Description ("No voice detected")] NoVoice = 1,
	[Description ("No speech recognized")] NoSpeech = 2,
	[Description ("Speech rejected by quality checks")] FilteredSpeech = 3,
	[Description ("Speech detected")] Speech = 4,
	}

/// <summary>
/// Good is zero, so a word is good only when no reason bit is set. Reasons combine: for example
/// ZeroDuration | TextVAD gives 1 | 8 = 9.
/// </summary>
[Flags]
public enum WordStatus : byte
	{
	Good = 0,
	[Description ("zero duration")] ZeroDuration = 1,
	[Description ("low text probability")] TextProbability = 2,
	[Description ("low tokens probability")] TokensProbability = 4,
	[Description ("text voice activity")] TextVAD = 8,
	[Description ("tokens voice activity")] TokensVAD = 0x10,
	[Description ("combined rule")] CombinedRule = 0x20,
	}
