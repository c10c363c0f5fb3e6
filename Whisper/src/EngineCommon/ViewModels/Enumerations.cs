/*
 * Byte enums for a live indicator's three states and debug log setup, each numbered from 0 by
 * position, so Default is 3.
 */
using System.ComponentModel;

namespace EngineCommon.ViewModels {
    public enum eLiveIndicatorStatus : byte
    {
        Idle,
        Blink1,
        Blink2
    }
    public enum DebugLogSetup : byte
    {
        [Description("Disabled")]
        Disabled = 0,
        [Description("Enabled")]
        Enabled,
        [Description("With profiler")]
        WithProfiler,
        [Description("Default")]
        Default
    }
}
