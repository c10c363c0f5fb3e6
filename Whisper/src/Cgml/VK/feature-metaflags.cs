/*
 * Two flag enums for Vulkan features and extensions; each member is one bit, so values combine
 * with bitwise or and are tested with masks.
 */
using System;

namespace Cgml.VK;

[Flags]
public enum FeatureFlags : ushort
{
    UnorderedViews = 1 << 0,
    Float16 = 1 << 1,
    Int16 = 1 << 2,
    Buffer16 = 1 << 3,
    Fp16Rounding = 1 << 4,
    WaveBasic = 1 << 5,
    WaveShuffle = 1 << 6,
    WaveOps16 = 1 << 7,
    Wave32 = 1 << 8,
    Wave64 = 1 << 9,
    TensorCores = 1 << 10,
}

[Flags]
public enum ExtensionFlags : byte
{
    TensorCores = 1 << 0,
    NvAftermath = 1 << 6,
    MemoryBudget = 1 << 7,
}
