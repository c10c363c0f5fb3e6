using EngineCommon.Benchmark;
using EngineCommon.GpuInfo;

namespace EngineCommon.Options
{
    /// <summary>
    /// Native layout; the flags fields match the ones reported in BackendInfo.
    /// </summary>
    public readonly unsafe struct BackendCapabilities
    {
        public readonly Cgml.BackendInfoValues info;
        public readonly ShaderModelFlags shaderModels;
        public readonly BackendMiscFlags miscFlags;
        public readonly GpuModelInfo modelInfo;
    }
    /// <summary>
    /// Combinable bits; None is zero so an empty set compares equal to it.
    /// </summary>
    [System.Flags]
    public enum BackendMiscFlags : byte
    {
        None                = 0,
        AmdBitcast          = 1 << 0,
        SM64CustomSelector  = 1 << 1,
    }
}
