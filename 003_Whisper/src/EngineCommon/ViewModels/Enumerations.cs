using System.ComponentModel;

namespace EngineCommon.ViewModels {
    /// <summary>
    /// Idle plus two alternating states used to animate the live indicator.
    /// </summary>
    public enum eLiveIndicatorStatus : byte
    {
        Idle,
        Blink1,
        Blink2
    }
    /// <summary>
    /// WithProfiler extends Enabled with profiling.
    /// </summary>
    public enum DebugLogSetup : byte
    {
        [Description("Default")]
        Default = 0,
        [Description("Disabled")]
        Disabled,
        [Description("Enabled")]
        Enabled,
        [Description("With profiler")]
        WithProfiler
    }
}
