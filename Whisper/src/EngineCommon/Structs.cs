using System;
using System.Runtime.InteropServices;

namespace EngineCommon
{
    /// <summary>
    /// A graphics adapter as the engine lists it; the name is copied when the record is marshaled,
    /// so the struct may be kept.
    /// </summary>
    public readonly struct AdapterDesc
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public readonly string name;
        public readonly Guid id;
        public readonly GpuInfo.GpuInformation info;

        public override string ToString() => name;
    }

    /// <summary>
    /// Options for loading a model; configValid false lets the engine pick the backend config.
    /// </summary>
    public struct ModelOptions
    {
        /// <summary>
        /// The model file.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string? path;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string? graphicAdapter;
        public PerformanceMode performanceMode;
        public Options.GraphicsAdapterType adapterType;
        [MarshalAs(UnmanagedType.U1)]
        public bool configValid;
        public BackendConfig config;
        public LogLevel logLevel;
        public BuiltinLogDestination builtinLog;
    }

    /// <summary>
    /// GPU backend settings; blittable, compared by value.
    /// </summary>
    public readonly struct BackendConfig : IEquatable<BackendConfig>
    {
        public readonly Cgml.GpuBackend backend;
        public readonly Cgml.ShaderModel shaderModel;
        public readonly byte queue;
        public readonly Benchmark.AmdFp16Bitcast bitcasts;
        public readonly ushort flags;

        public BackendConfig(Cgml.GpuBackend backend, Cgml.ShaderModel shaderModel, byte queue, Benchmark.AmdFp16Bitcast bitcasts, ushort flags)
        {
            this.backend = backend;
            this.shaderModel = shaderModel;
            this.queue = queue;
            this.bitcasts = bitcasts;
            this.flags = flags;
        }

        public bool Equals(BackendConfig other) =>
            backend == other.backend && shaderModel == other.shaderModel && queue == other.queue
            && bitcasts == other.bitcasts && flags == other.flags;

        public override string ToString() =>
            $"{backend}, shader model {shaderModel}, queue {queue}, AMD bitcasts {bitcasts}, flags 0x{flags:X}";
    }

    /// <summary>
    /// State of a game chat session, reported to the chat sinks; no managed code reads the values.
    /// </summary>
    public enum eGameChatState : byte
    {
    }
}
