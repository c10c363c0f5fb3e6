/*
 * Runs the Whisper engine on each file of a batch and receives its text as the sink.
 * `createEngineOptions` loads the transcribe options from the registry, turns on word timestamps
 * when the output format needs them, and wraps them for `transcribeFile`. That method passes them
 * with the per-file Whisper options to the engine, with this object as the callback target. New
 * segments are written to the current destination after a cancellation check.
 */
using System.Collections.Generic;
using EngineCommon;
using EngineCommon.Audio;
using EngineCommon.Progress;
using Whisper;
using Whisper.ViewModels;

namespace TranscribeFile.ViewModels
{
    internal sealed class WhisperBatchJob : BatchJob, iTextSink
    {
        public WhisperBatchJob(TranscribeVM vm) : base(vm) { }

        bool iTextSink.shouldCancel()
        {
            return cancelJob.IsCancellationRequested;
        }

        void iTextSink.onNewText(IReadOnlyList<Segment> segments)
        {
            // Checked before any segment is written.
            throwWhenCancelled();
            iTextDestination dest = destination;
            foreach (Segment item in segments)
                dest.addSegment(item);
        }

        void iTextSink.onAudioInfo(iAudioTrack audioTrack, iFileProgress fileProgress)
        {
            base.progress.fileProgress.setSource(fileProgress);
        }

        void iTextSink.onSpokenLanguage(string id, string name)
        {
            // ignore
        }

        int iTextSink.selectAudioTrack(iAudioTrack[] tracks)
        {
            return selectAudioTrack(tracks);
        }

        protected override iEngineOptions createEngineOptions()
        {
            TranscribeOptions transcribeOptions = OptionsModel.load(owner.registryKey).transcribe;
            if (outputFormat.requiresWordTimestamps)
                transcribeOptions.wordTimestamps = true;

            RegistryExt.applyRegistryLoggingFlags(transcribeOptions);
            return new Options(transcribeOptions);
        }

        protected override void transcribeFile(string path, iEngineOptions? optionsOrNull)
        {
            // Both casts assume the file options are Whisper options and the engine options came
            // from `createEngineOptions`; anything else throws `InvalidCastException`.
            WhisperOptions whisperOptions = (WhisperOptions)fileOptions;
            Options engineOptions = (Options)optionsOrNull!;
            transcribe.whisper.transcribeFile(ref whisperOptions.options, path, this, engineOptions.options);
        }

        /// <summary>
        /// Wraps the transcribe options so they can pass through the shared options interface.
        /// </summary>
        private sealed class Options : iEngineOptions
        {
            public readonly TranscribeOptions options;

            public Options(TranscribeOptions options)
            {
                this.options = options;
            }
        }
    }
}
