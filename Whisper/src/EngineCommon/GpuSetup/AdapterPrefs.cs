/*
 * Pairs data for GPU adapter setup in two immutable structs: one ties a backend configuration to
 * the source its defaults came from and prints both, the other ties an adapter's Guid to its
 * reported GPU information.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace EngineCommon.GpuSetup
{
    public readonly struct ModelConfigEntry
    {
        public readonly DefaultConfigSource configType;
        public readonly BackendConfig config;

        public ModelConfigEntry(DefaultConfigSource configType, in BackendConfig config)
        {
            this.configType = configType;
            this.config = config;
        }

        public override string
        ToString() => $"{configType}: {config}";
    }

    public readonly struct ModelConfigAdapter
    {
        public readonly GpuInfo.GpuInformation info;
        public readonly Guid device;

        public ModelConfigAdapter(in Guid device, in GpuInfo.GpuInformation info)
        {
            this.device = device;
            this.info = info;
        }
    }
}
