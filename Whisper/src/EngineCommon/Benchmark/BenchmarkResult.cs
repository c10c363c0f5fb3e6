/*
 * Holds one benchmark outcome. The two tick counts become TimeSpans, and rate divides audio length
 * by transcription time, so 60 s transcribed in 10 s gives 6.
 */
using EngineCommon.Stats;
using System;
using System.Runtime.InteropServices;

namespace EngineCommon.Benchmark;

public struct BenchmarkResult
{
    public BenchmarkTest test;
    public MemoryUse memory;
    internal long m_audio;
    internal long m_transcribe;

    [MarshalAs(UnmanagedType.LPWStr)]
    public string text;

    public TimeSpan audio => TimeSpan.FromTicks(m_audio);
    public TimeSpan transcribe => TimeSpan.FromTicks(m_transcribe);
    public double rate => (double)m_audio / (double)m_transcribe;
}
