/*
 * Four job states: idle, listing tracks, selecting tracks and transcribing, stored as bytes.
 */
namespace TranscribeFile.ViewModels
{
    internal enum eJobState : byte
    {
        Idle = 0,
        ListTracks,
        SelectTracks,
        Transcribe,
    }
}
