using System;

namespace Whisper {
	/// <summary> Decoding options. Part of <see cref="TranscribeOptions"/>. <para/> 
	/// Partial (subset only) port of https://github.com/openai/whisper/blob/main/whisper/decoding.py </summary>
	public sealed class DecodingOptions {
		/// <summary> number of tokens to sample </summary>
		public int? sampleLen;

		/// <summary> number of independent sample trajectories, if t > 0 </summary>
		public int? bestOf;

		/// <summary> number of beams in beam search, if t == 0 </summary>
		public int? beamSize;

		/// <summary> patience in beam search (arxiv:2204.05424) </summary>
		public float? patience;

		/// <summary> "alpha" in Google NMT, or None for length norm, when ranking generations to select which to return </summary>
		public float? lengthPenalty;

		/// <summary> text or tokens </summary>
		public string? prompt;

		/// <summary> text or tokens for the decoder to begin decoding from </summary>
		public string? prefix;

		/// <summary> list of tokens ids (or comma-separated token ids) to suppress. -1 will suppress a default set of symbols as defined in tokenizer.non_speech_tokens() </summary>
		public string? suppressCustom;

		/// <summary> use &lt;|notimestamps|&gt; to sample text tokens only </summary>
		public bool withoutTimestamps;

		/// <summary> Clamp initial timestamp tokens to not exceed this value </summary>
		public TimeSpan? maxInitialTimestamp = TimeSpan.FromSeconds(1f);

		/// <summary> Suppress non-speech tokens </summary>
		public bool suppressNonSpeechTokens = true;
		/// <summary> Suppress blank outputs at the beginning of the sampling </summary>
		public bool suppressBlank = true;
		/// <summary> Filter tokens which do not form valid Unicode </summary>
		public bool unicodeFilter = true;
	}
}
