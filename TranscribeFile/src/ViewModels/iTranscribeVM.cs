/*
 * The commands a transcription page offers its view: pick audio, transcribe, options, copy text as
 * a whole, window or segment, and cancel, next or back.
 */
using Whisper.ViewModels;

namespace TranscribeFile.ViewModels
{
    internal enum eCopySource : byte { All, Window, Segment }

    internal interface iTranscribeVM
    {
        void browseForAudio();
        void transcribeFile();
        void advancedOptions();
        void copyText(bool formatted, eCopySource what, TranscribedSegment? segment = null);

        void actCancel();
        void actNext();
        void actBack();
    }
}
