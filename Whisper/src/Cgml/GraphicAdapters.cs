/*
 * Describes one graphics adapter for a backend: its memory sizes, vendor and device numbers,
 * backend, adapter type, shader model and two sets of feature bits. Enums for vendor, optional
 * features and adapter type sit alongside it.
 */
using ComLight;
using Cgml;
using static Cgml.BackendInfoValues;

namespace Cgml;

/// <summary>
/// All fields are readonly and there is no constructor, so a default value has every field zero.
/// </summary>
public readonly struct BackendInfoValues
{
    public readonly float dedicatedVram;
    public readonly float sharedSystemRam;
    public readonly eGpuVendor vendor;
    public readonly ushort device;
    public readonly GpuBackend backend;
    public readonly eGpuType gpuType;
    public readonly ShaderModel shaderModel;
    public readonly eOptionalFeatures optionalFeatures;
    public readonly uint vulkanFeatures;
}

public enum eGpuVendor : ushort
{
    AMD = 0x1002,
    ATI = 0x1022,
    NVidia = 0x10DE,
    Intel = 0x8086,
    VMWare = 0x15AD,
    Microsoft = 5140,
    Qualcomm = 20803,
}

/// <summary>
/// Optional GPU features reported by the backend, as raw bits.
/// </summary>
[System.Flags]
public enum eOptionalFeatures : uint
{
}

public enum eGpuType : byte
{
    Unknown,
    Integrated,
    Discrete,
}
