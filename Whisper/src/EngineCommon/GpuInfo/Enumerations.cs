/*
 * Byte-sized architecture enumerations for three GPU vendors, each starting at Prehistoric = 0
 * with later members numbered by position, plus a flags byte describing the GPU.
 */
using System;
namespace EngineCommon.GpuInfo
{
    public enum NVidiaArch : byte
    {
        Prehistoric = 0,
        Fermi,
        Kepler,
        Maxwell,
        Pascal,
        Volta,
        Turing,
        Ampere,
        Hopper,
        Lovelace,
        Blackwell,
        /// <summary>
        /// Sharing a line changes nothing: Rubin is 11 and Feynman 12.
        /// </summary>
        Rubin, Feynman
    }
    public enum IntelArch : byte
    {
        Prehistoric = 0,
        IvyBridge,
        Haswell,
        Broadwell,
        Skylake,
        OtherLakes,
        XeLP, XeHP, XeHPC, XeHPG, XeLPG,
        Xe2LPG, Xe2HPG,
    }
    public enum AmdArch : byte
    {
        Prehistoric = 0,
        TeraScale2,
        TeraScale3,
        GCN1,
        GCN2,
        GCN3,
        GCN4,
        GCN5,
        GCN51,
        RDNA1,
        RDNA2,
        RDNA3,
        RDNA35,
        RDNA4,
    }
    /// <summary>
    /// Mobile | SharedMemory gives 3.
    /// </summary>
    [Flags]
    public enum GpuInfoFlags : byte
    {
        Mobile      = 1 << 0,
        SharedMemory = 1 << 1,
    }
}
