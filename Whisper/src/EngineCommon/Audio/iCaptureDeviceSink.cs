using System;
using ComLight;
using EngineCommon.Audio;
using static EngineCommon.Audio.CaptureDeviceRole;

namespace EngineCommon.Audio;

/// <summary>
/// Flags; a device can hold several roles at once.
/// </summary>
[Flags]
public enum CaptureDeviceRole : byte
{
    None = 0,
    Console = 1 << 0,
    Communications = 1 << 1,
    Multimedia = 1 << 2,
}

[ComInterface("6472928e-55c8-470b-9532-987604fef079", eMarshalDirection.ToNative)]
public interface iCaptureDeviceSink
{
    /// <summary>
    /// Change the size of the collection, discarding any extras or filling in with empty descriptors
    /// </summary>
    void resize(int count);

    /// <summary>
    /// Set the collection entry at idx to descritpion desc
    /// </summary>
    void setItem(int idx, in CaptureDevice dev);
}
