/*
 * Byte enum of model families; zero has no member, so the default matches neither family.
 */
namespace EngineCommon;

public enum eModelType : byte
{
    Whisper = 1,
    Voxtral = 2,
}
