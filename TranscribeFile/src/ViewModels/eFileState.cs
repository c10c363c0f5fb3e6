/*
 * Five file states from Setup to Completed or Failed, stored as bytes.
 */
namespace TranscribeFile.ViewModels
{
    internal enum eFileState : byte
    {
        Setup = 0,
        Pending,
        Processing,
        Completed,
        Failed,
    }
}
