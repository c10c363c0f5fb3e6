/*
 * Memory figures in bytes, split into system RAM and VRAM. MemoryStats always prints model use,
 * and adds peak and current temporaries only when any() finds a positive peak.
 */
namespace EngineCommon.Stats;

public readonly struct MemoryUse
{
    public readonly long bytesSystemMem;
    public readonly long bytesVram;

    public override string ToString()
    {
        return MiscUtils.printMemoryUse(in this);
    }

    /// <summary>
    /// Zero or negative values in both fields count as no use.
    /// </summary>
    internal bool any()
    {
        return (bytesSystemMem > 0) || (bytesVram > 0);
    }
}



public struct MemoryStats
{
    public MemoryUse model;
    public MemoryUse temp;
    public MemoryUse maxTemp;

    public override string ToString()
    {
        if ( maxTemp.any() )
        {
            return string.Format("model: {0}; peak temporaries: {1}; current temporaries: {2}", model, maxTemp, temp);
        }
        else
        {
            return string.Format("model: {0}", model);
        }
    }
}
