using System;

namespace Whisper {
	/// <summary> 1-frame capture <see cref="TranscribeEngine.getCaptureLatency"/> metadata </summary>
	public readonly struct LatencyInfo {
		#region Underlying variables
		/// <summary> Estimated engine audio capture latency. </summary>
		private readonly long m_latency;

		public readonly WindowStatus status;
		#endregion
		#region Accessors

		/// <summary> Estimated capture latency. </summary>
		public TimeSpan latency => TimeSpan.FromTicks(m_latency);

		/// <summary> Implicit conversion to bool. Returns false on unset/0 latency. </summary>
		public static implicit operator bool(in LatencyInfo lat) => lat.m_latency > 0 && lat.status != default(WindowStatus);
		#endregion
		#region Constructor

		internal LatencyInfo(TimeSpan latency, WindowStatus status) {
			m_latency = latency.Ticks;
			this.status = status;
		}

		internal LatencyInfo(in LatencyInfo that) {
			m_latency = that.m_latency;
			status = that.status;
		}
		#endregion
	}
}
