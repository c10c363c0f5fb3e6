/*
 * Lets an object answer a window close request with a response value.
 */
namespace TranscribeFile.ViewModels
{
    internal interface iCancelWindowClose
    {
        WindowCloseResponse requestClose();
    }
}
