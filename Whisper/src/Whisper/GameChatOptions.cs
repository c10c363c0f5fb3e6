using EngineCommon.Audio;
using System;
using System.Runtime.InteropServices;

namespace Whisper {

	/// <summary>
	/// Plain struct with marshalling attributes on its fields.
	/// </summary>
	public struct sGameChatOptions {

		/// <summary> <see cref="Device.uniqueID"/> or null for default device </summary>
		[MarshalAs(UnmanagedType.LPWStr)]
		public string? deviceEndpoint;

		/// <summary> Identifies the capture device backend. </summary>
		public AudioCaptureBackend deviceBackend;

		/// <summary> Set of (<see cref="GameChatFlags"/>) </summary>
		public Whisper.GameChatFlags flags;

		public float voiceDetectionThreshold {
			// A stored 0 reads back as 0.5, so default-initialized options get a 0.5 threshold.
			readonly get => GameChatOptions.voiceThresholdFloat(m_voiceDetectionThreshold);
			// Values round to 1/256 steps and clamp to 1..255, e.g. 0.4 stores 102 and reads back
			// 0.3984.
			set => m_voiceDetectionThreshold = GameChatOptions.voiceThresholdByte(value);
		}
		/// <summary> "Voice was detected" threshold </summary>
		/// <remarks> Uses u8.8 fixed point for UI purposes. Use <see cref="voiceDetectionThreshold"/> to access. </remarks>
		private byte m_voiceDetectionThreshold;

		/// <summary> Source language to expect. </summary>
		public LanguageID language;

		#region Buffers

		/// <summary> Minimum duration of a transcribed segment. </summary>
		public ushort minDuration;

		/// <summary> Maximum duration of a transcribed segment. </summary>
		public ushort maxDuration;

		/// <summary> At the point of Voice Activity trigger, include up to this much elapsed audio before in the beginning
		/// of the transcribed segment. </summary>
		public ushort pastBuffer;

		/// <summary> Skip at most this much silence if detected <b>at the beginning</b> of new un-inferred buffer. </summary>
		public ushort maxStartSilence;

		/// <summary> Clip silent periods to at most this length if they occur within a voice activity window. </summary>
		public ushort maxMidSilence;
		#endregion Buffers

		/// <summary> Rules to amend or suppress incompletely transcribed words. </summary>
		public Whisper.Capture.LiveTokensFilters tokensFilters;
	}

	[StructLayout(LayoutKind.Auto)]
	public readonly struct GameChatOptions {
		public readonly sGameChatOptions gameChat;
		public readonly TranscribeOptions transcribe;

		public GameChatOptions(sGameChatOptions gameChat, TranscribeOptions transcribe) {
			this.gameChat = gameChat;
			this.transcribe = transcribe;
		}

		/// <summary> Test if the specified flag is among <see cref="sGameChatOptions.flags"/>. </summary>
		public bool hasFlag(GameChatFlags flag) => (flag & gameChat.flags) != 0;

		/// <summary> Convert one byte fixed point u8.8 number to normalized single precision float. Exact; 0 means 0.5. </summary>
		public static float voiceThresholdFloat(byte u8) => u8 != 0 ? 1f / 256 * u8 : 0.5f;
		/// <summary> Convert normalized single precision float to one byte fixed point u8.8 number. With rounding. </summary>
		public static byte voiceThresholdByte(float fp32) => checked((byte) Net4Compat.clamp((int) MathF.Round(fp32 * 256), 1, 255));

	}
}
