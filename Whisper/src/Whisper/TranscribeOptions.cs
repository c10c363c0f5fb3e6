using System;
using System.Collections.Generic;
using EngineCommon;

namespace Whisper {
	/// <summary> Parameters for a transcribing call. </summary>
	/// <remarks> Partially equivalent to other implementations of the inference engine, which use "torch" and kwargs. </remarks>
	public sealed class TranscribeOptions {
		/// <summary> Default sampling temperatures. </summary>
		public static readonly IReadOnlyList<float> defaultTemperatures = Array.AsReadOnly(new[] {
			0.000f, 0.125f, 0.1875f, 0.25f, 0.3125f
		});
		/// <summary> Smallest valid sampling temperature. </summary>
		public const float minTemperature = 1f/16384f;

		/// <summary> Text to provide as a prompt for the first window </summary>
		public string? initialPrompt;

		/// <summary> whether to provide the previous output as a prompt for the next window </summary>
		public bool carryInitialPrompt;

		/// <summary> control whether the performed transcription should be described in terms of timing of its words. </summary>
		public bool wordTimestamps;

		/// <summary> if enabled, skip silent periods longer than this threshold (in seconds) when a possible hallucination
		/// is detected </summary>
		public TimeSpan? hallucinationSilenceThreshold;

		/// <summary> Array of <see cref="ClipSlice"/> </summary>
		public ClipSlice[]? clipTimestamps;

		/// <summary> Decoding options </summary>
		public DecodingOptions? decodingOptions;

		/// <summary> temperatures to use for sampling.
		/// It can be a tuple of temperatures, which will be successively used upon failures according to either
		/// `compression_ratio_threshold` or `logprob_threshold`. </summary>
		public IReadOnlyList<float> temperatures = defaultTemperatures;

		/// <summary> if the gzip compression ratio is higher than this value, treat the decoding as failed </summary>
		public float? compressionRatioThreshold = 2.4f;

		/// <summary> if the average log probability is lower than this value, treat the decoding as failed </summary>
		public float? logprobThreshold = -1;

		/// <summary> if the probability of the token is higher than this value AND the decoding has failed due to `logprob_threshold`,
		/// consider the segment as silence </summary>
		public float? noSpeechThreshold = 0.6f;

		/// <summary> if true, provide the previous output of the model as a prompt for the next window;
		/// disabling may make the text inconsistent across windows, but the model becomes less prone to getting stuck in a failure loop,
		/// such as repetition looping or timestamps going out of sync. </summary>
		public bool conditionOnPreviousText = true;

		/// <summary> Prepended punctuation characters </summary>
		public string prependPunctuations = "\"'“¿([{-";

		/// <summary> Appended punctuation characters </summary>
		public string appendPunctuations = "\"'.。,，!！?？:：”)]}、";

		/// <summary> Engine debug info OR'ed flags. </summary>
		public eDebugLoggingFlags debugLoggingFlags;
	}
}
