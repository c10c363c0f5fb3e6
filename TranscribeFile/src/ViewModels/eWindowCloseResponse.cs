/*
 * Three answers to a close request: proceed, cancel or postpone; Proceed is zero.
 */
namespace TranscribeFile.ViewModels
{
    internal enum eWindowCloseResponse : byte
    {
        Proceed = 0,
        Cancel,
        Postpone
    }
}
