/*
 * Describes what a backend on a given adapter can do, keys such results by adapter and backend,
 * and defines a flags byte for miscellaneous capabilities.
 */
using System;
using EngineCommon.Benchmark;
using EngineCommon.GpuInfo;

namespace EngineCommon.Options
{
    public readonly unsafe struct BackendCapabilities
    {
        public readonly Cgml.BackendInfoValues info;
        public readonly ShaderModelFlags shaderModels;
        public readonly BackendMiscFlags miscFlags;
        public readonly GpuModelInfo modelInfo;
    }
    /// <summary>
    /// Adapter and backend whose capabilities are queried; a dictionary key, compared by value.
    /// </summary>
    public readonly struct BackendCapsKey : IEquatable<BackendCapsKey>
    {
        public readonly Guid adapterId;
        public readonly Cgml.GpuBackend backend;

        public BackendCapsKey(Guid adapterId, Cgml.GpuBackend backend)
        {
            this.adapterId = adapterId;
            this.backend = backend;
        }

        /// <summary>
        /// Keys match only when both the adapter Guid and the backend are equal; this and
        /// GetHashCode must cover the same fields, or equal keys could land in different dictionary
        /// buckets.
        /// </summary>
        public bool Equals(BackendCapsKey other) => adapterId == other.adapterId && backend == other.backend;
        public override bool Equals(object? obj) => obj is BackendCapsKey other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(adapterId, backend);
    }
    [System.Flags]
    public enum BackendMiscFlags : byte
    {
        /// <summary>
        /// AmdBitcast | SM64CustomSelector is 3.
        /// </summary>
        None                = 0,
        AmdBitcast          = 1 << 0,
        SM64CustomSelector  = 1 << 1,
    }
}
