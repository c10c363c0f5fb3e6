/*
 * Reloads shaders for a backend configuration and returns the time taken to process audio bytes of
 * a given MIME type.
 */
using EngineCommon.Options;
using System;

namespace EngineCommon.Benchmark
{
    public interface iTranscribeBench
    {
        void reloadShaders(in BackendConfig config, BuiltinLogDestination builtinLog);
        TimeSpan measureTime(ReadOnlyMemory<byte> audio, string mimeType);
    }
}
