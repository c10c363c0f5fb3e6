/*
 * Names the three GPU backends, each with display text in its Description attribute.
 */
using ComLight;
using Cgml;
using System.ComponentModel;

namespace Cgml;

public enum GpuBackend : byte
{
    [Description("Direct3D 12")]
    Direct3D12,
    [Description("Direct3D 11")]
    Direct3D11,
    [Description("Vulkan 1.3")]
    Vulkan,
}
