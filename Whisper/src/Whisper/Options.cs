/*
 * Bit masks with one distinct power-of-two bit per option field and per decoding-option field, so
 * several fields combine with OR, for example 0x80 | 0x20 = 0xA0.
 */
using System;

namespace Whisper;

[Flags] enum eOptionsField : uint
	{
	Temperatures = 1,
	CompressionRatioThreshold = 2,
	LogprobThreshold = 4,
	NoSpeechThreshold = 8,
	ConditionOnPreviousText = 0x10,
	InitialPrompt = 0x20,
	CarryInitialPrompt = 0x40, 
	WordTimestamps = 0x80,
	PrependPunctuations = 0x100,
	AppendPunctuations = 0x200,
	HallucinationSilenceThreshold = 0x400,
	ClipTimestamps = 0x800,
	DebugFlags = 0x1000,
	DecodingOptions = 0x2000
	}

[Flags] enum eDecodingOptionsField : uint
	{
	SampleLen = 1,
	BestOf = 2,
	BeamSize = 4,
	Patience = 8,
	LengthPenalty = 0x10,
	Prompt = 0x20,
	Prefix = 0x40,
	SuppressNonSpeechTokens = 0x80,
	SuppressCustom = 0x100,
	SuppressBlank = 0x200,
	WithoutTimestamps = 0x400,
	MaxInitialTimestamp = 0x800,
	UnicodeFilter = 0x1000
	}

/// <summary>
/// Two-state byte enum; Uncompressed is zero, the default.
/// </summary>
public enum eTensorCompression : byte
	{
	Uncompressed, Compressed
	}
