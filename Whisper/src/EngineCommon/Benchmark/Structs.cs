using EngineCommon.GpuInfo;
using System.ComponentModel;
#pragma warning disable 649
namespace EngineCommon.Benchmark
{
    /// <summary>
    /// Layout is read directly from native memory, so field order and types must match the native
    /// structure.
    /// </summary>
    public readonly unsafe struct AdapterInfo
    {
        public readonly float dedicatedVram, sharedSystemRam;
        public readonly GpuInformation info;
    }
    /// <summary>
    /// One test of a benchmark; opaque, as managed code only passes it on. No file gives its
    /// layout, so the fields after it in BenchmarkResult sit where the engine's may not.
    /// </summary>
    public readonly struct BenchmarkTest
    {
    }
    /// <summary>
    /// Values are stored as a byte and shared with native code; keep the numbering when adding
    /// members.
    /// </summary>
    public enum AmdFp16Bitcast : byte
    {
        [Description("not applicable")]
        NotApplicable = 0,
        [Description("enabled")]
        Enabled,
        [Description("disabled")]
        Disabled
    }
    /// <summary>
    /// Mirrors a native structure field by field; reordering or resizing any field breaks the
    /// layout.
    /// </summary>
    public readonly unsafe struct BackendInfo
    {
        public readonly Cgml.GpuBackend backend;
        public readonly Cgml.eGpuType gpuType;
        public readonly Cgml.ShaderModel shaderModel;
        public readonly Cgml.eOptionalFeatures optionalFeatures;
        public readonly uint vulkanFeatures;
        public readonly EngineCommon.Options.ShaderModelFlags shaderModels;
        public readonly EngineCommon.Options.BackendMiscFlags miscFlags;
    }
}
