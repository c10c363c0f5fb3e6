using System;
using System.Runtime.InteropServices;
using EngineCommon.Audio;

namespace Whisper {

	/// <summary> Options for the audio capture. </summary>
	public struct CaptureOptions {

		/// <summary> <see cref="Device.uniqueID"/> or null for default device </summary>
		[MarshalAs(UnmanagedType.LPWStr)]
		public string? deviceEndpoint;

		/// <summary> Desired capture device latency in <see cref="TimeSpan"/> ticks;
		/// see <see cref="defaultCaptureLatency"/> </summary>
		public long captureLatency;

		/// <summary> Past capture buffer in <see cref="TimeSpan"/> ticks to include before first detected speech;
		/// see <see cref="defaultPastWindow"/> </summary>
		public long pastWindow;

		/// <summary> Language ID or empty for automatic detection. </summary>
		public LanguageID language;

		/// <summary> Identifies the capture device backend. </summary>
		public AudioCaptureBackend deviceBackend;

		/// <summary> Threshold below which captured audio is considered "silent"
		/// and not sent for inference. <para/>
		/// Default value is 50 (~0.2); (0..255) interval. </summary>
		[MarshalAs(UnmanagedType.U1)]
		public byte voiceDetectorThreshold;

		/// <summary>
		/// 50 of 255 is about 0.2 of full range.
		/// </summary>
		public const byte defaultVoiceThreshold = 50;

		/// <summary> Value calculation window size. </summary>
		public VoiceActivityWindow voiceDetectorWindow;

		/// <summary>
		/// Used as the voiceDetectorWindow default.
		/// </summary>
		public const VoiceActivityWindow defaultVoiceDetectorWindow = VoiceActivityWindow.Maximum;

		/// <summary> Sampler temperature value. </summary>
		public float temperature;
		/// <summary>
		/// Used as the temperature default by the capture options view model.
		/// </summary>
		public const float defaultTemperature = 0.11f;

		/// <summary> Default capture temporal latency, 2 sec. </summary>
		public static TimeSpan defaultCaptureLatency => TimeSpan.FromSeconds(2);
		/// <summary> Default past buffer inclusion window, 10 sec. </summary>
		public static TimeSpan defaultPastWindow => TimeSpan.FromSeconds(10);
	}
}
