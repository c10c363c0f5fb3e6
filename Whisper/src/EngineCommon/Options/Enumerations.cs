/*
 * Byte enums for adapter choice, supported shader models and the AMD FP16 bitcast option.
 */
using System;
using System.ComponentModel;

namespace EngineCommon.Options
{
    public enum GraphicsAdapterType : byte
    {
        [Description("Detect automatically")]
        Auto = 0,
        [Description("Integrated graphics")]
        Integrated,
        [Description("Discrete graphics")]
        Discrete
    }
    [Flags]
    public enum ShaderModelFlags : byte
    {
        /// <summary>
        /// One bit per shader model: SM50 | SM64 is 9, and all five set give 31.
        /// </summary>
        SM50  = 1 << 0,
        SM60  = 1 << 1,
        SM62  = 1 << 2,
        SM64  = 1 << 3,
        SM610 = 1 << 4,
    }
    /// <summary>
    /// Separate from the Benchmark enum of the same name, whose zero means not applicable rather
    /// than automatic.
    /// </summary>
    public enum AmdFp16Bitcast : byte
    {
        [Description("Automatic")]
        Auto = 0,
        [Description("Enabled")]
        Enabled,
        [Description("Disabled")]
        Disabled
    }
}
