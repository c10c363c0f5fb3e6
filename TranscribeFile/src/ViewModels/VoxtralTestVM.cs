/*
 * Runs a test transcription of one audio file with the Voxtral engine and shows the text live as
 * segments. `transcribeFile` starts a job, or cancels it when one is already running. The engine
 * runs on the thread pool and calls back through the nested sink, which fills one mutable segment
 * and posts add and replace steps to the UI dispatcher. Moving next cancels and awaits any running
 * job, saves preferences and completes `task` with the file options. Moving back completes it with
 * null, and cancelling marks it cancelled.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Voxtral;
using Voxtral.ViewModels;
using Whisper.ViewModels;
using Dispatcher = System.Windows.Threading.Dispatcher;

namespace TranscribeFile.ViewModels
{
    public sealed class VoxtralTestVM : TestBaseVM, iTranscribeVM, IDisposable
    {
        private readonly iVoxtralTranscribe transcribe;
        private readonly IDisposable taskReg;
        private readonly TextSink textSink;
        private readonly iTextSinkInterop2 textSinkInterop;
        private readonly Dispatcher dispatcher;
        /// <summary>
        /// Both delegates are created once so that each post to the dispatcher reuses them.
        /// </summary>
        private readonly Action pfnAddCurrent;
        private readonly Action<iTextSegmentBase> pfnReplaceLast;
        /// <summary>
        /// Collects the words of the segment in progress. At segment start it is shown in the list,
        /// at segment end an immutable copy replaces it, and then it is cleared for reuse.
        /// </summary>
        private readonly iMutableTextSegment currentSegment;
        /// <summary>
        /// Keeps repeated begin edges from adding the live segment to the list twice.
        /// </summary>
        private bool currentSegmentAdded;

        /// <summary>
        /// Completed once by next, back or cancel; a null result means the user went back.
        /// </summary>
        internal Task<EngineFileOptions?> task => tcsResult.Task;
        private readonly TaskCompletionSource<EngineFileOptions?> tcsResult = new TaskCompletionSource<EngineFileOptions?>();

        public string fileSummary { get; private set; } = " ";

        internal VoxtralTestVM(MainWindowVM owner, EngineCommon.TranscribeEngine engine)
            : base(owner)
        {
            this.transcribe = engine.voxtral;

            this.scriptFilter = new ScriptFilterVM(owner.registryKey);

            this.segmentPrefsVm = new TextViewPrefsVM(Voxtral.ViewModels.eWordHighlight.ProbAverage);
            this.segments = new ObservableCollection<iTextSegmentBase>();
            this.dispatcher = this.owner.window.Dispatcher;
            this.performanceStats = new EngineCommon.ViewModels.PerformanceStatsVM(dispatcher);
            this.performanceStats.subscribe(engine);
            this.currentSegment = TextSegments.createSegment(this.segmentPrefsVm, dispatcher);
            this.textSink = new TextSink(this);
            this.textSinkInterop = TextSinkAdapter.interopSink(this.textSink);
            pfnAddCurrent = addCurrentSegment;
            pfnReplaceLast = replaceLastSegment;

            this.fileProgress = new FileProgressVM(this.dispatcher);

            // Default of 1.5 seconds, kept unless the registry holds a value.
            this.maxSegmentSilence = 1.5;
            // Only values in [0, 65535] are accepted; 65535 is the saved form of zero seconds.
            if (EngineCommon.RegistryExt.getDword(owner.registryKey, "maxSegmentSilence") is { } sec && sec >= 0 && sec <= ushort.MaxValue)
                maxSegmentSilenceMs = unchecked((ushort)sec);

            // This registration is released in `Dispose`.
            this.taskReg = EngineCommon.ViewModels.PendingTask.register(tcsResult);
        }

        protected override void setCancelledResult() => tcsResult.TrySetCanceled();
        protected override void setBackResult() => tcsResult.TrySetResult(null);
        void iTranscribeVM.browseForAudio() => browseForAudio();

        public ScriptFilterVM scriptFilter { get; }
        public double maxSegmentSilence { get; set; }
        /// <summary>
        /// Milliseconds form used by the engine and the registry, where 65535 stands for zero.
        /// Example: 1.5 s gives 1500, 0 s gives 65535, and reading 65535 sets zero seconds.
        /// </summary>
        private ushort maxSegmentSilenceMs { get => saturatedMilliseconds(maxSegmentSilence); set { if (value == ushort.MaxValue) maxSegmentSilence = 0; else maxSegmentSilence = value / 1000.0; } }
        /// <summary>
        /// The first clamp keeps the rounded value inside int range before the cast, and the second
        /// limits it to ushort. Example: 100 s gives 100000, then 65536, then 65535; -2 s gives 0,
        /// which becomes 65535.
        /// </summary>
        private static ushort saturatedMilliseconds(double sec) { int i = unchecked((int)Net4Compat.clamp(Math.Round(sec * 1000.0), -65536.0, 65536.0)); i = Net4Compat.clamp(i, 0, ushort.MaxValue); if (i == 0) return ushort.MaxValue; else return unchecked((ushort)i); }
        public TextViewPrefsVM segmentPrefsVm { get; }

        /// <summary>
        /// The same command starts a job or, when one is running, asks it to cancel.
        /// </summary>
        async void iTranscribeVM.transcribeFile()
        {
            if (this.transcribeTask is { } t)
            {
                this.cancelJob?.Cancel();
                // The button stays disabled until the cancelled job actually ends.
                this.cancelEnabled = false;
                this.NotifyOfPropertyChange(nameof(transcribeOrCancelEnabled));
                return;
            }

            string path = this.audioPath;
            if (!File.Exists(path))
            {
                System.Windows.MessageBox.Show(window, "The input audio file is missing", "Unable to transcribe", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return;
            }

            // The path and options are saved before the run, so they persist even if it fails.
            Preferences.saveTestAudio(owner.registryKey, path);
            this.savePreferences();

            TaskCompletionSource<bool> tcsJob = new TaskCompletionSource<bool>();
            CancellationTokenSource cancelJob = new CancellationTokenSource();
            this.cancelJob = cancelJob;
            // Set before the first await so that a second click, or next, sees the running job.
            this.transcribeTask = tcsJob.Task;
            try
            {
                // Output from any earlier run is cleared on the UI thread before the engine starts
                // calling back.
                this.segments.Clear();
                this.currentSegment.clear(this);
                this.currentSegmentAdded = false;
                this.textSink.cancelToken = cancelJob.Token;
                this.cancelEnabled = true;
                this.fileSummary = " ";
                this.enableGui(false);

                // Runs on the thread pool; the options are built there from the current settings.
                void Job()
                {
                    var options = this.makeFileOptions();
                    this.transcribe.transcribeFile(ref options, this.textSinkInterop, path);
                }

                Stopwatch sw = Stopwatch.StartNew();
                await Task.Run(Job);
                sw.Stop();
                // Lets `actNext` wait for this run to finish; true means it succeeded.
                tcsJob.SetResult(true);

                this.cancelJob = null;
                this.transcribeTask = null;
                // The summary uses the audio duration that the engine reported through
                // `onFileBegin`.
                this.formatSummary(sw.Elapsed);
                this.enableGui(true);
            }
            catch (Exception ex)
            {
                tcsJob.SetResult(false);
                this.cancelJob = null;
                this.transcribeTask = null;
                this.enableGui(true);
                // A failure after a cancel request counts as a user cancel, so no message is
                // shown.
                if (cancelJob.IsCancellationRequested)
                    return;

                this.reportTranscribeException(ex, "Unable to transcribe");
            }
            finally
            {
                // The sink stops seeing this job's token once the job has ended.
                this.textSink.cancelToken = default;
            }
        }

        /// <summary>
        /// Only the script filter and the maximum silence come from the user; the other values are
        /// fixed. The silence is passed in milliseconds, with 65535 meaning zero.
        /// </summary>
        internal VoxtralFileOptions makeFileOptions()
        {
            VoxtralFileOptions options = default;
            options.common.transcriptionDelay = 30;
            options.common.tokenFilter = this.scriptFilter.selectedItem.value;
            options.common.latency = VoxtralLatency.Maximum;
            options.common.voiceDetectorThreshold = 0;
            options.maxSilenceInsideSegment = this.maxSegmentSilenceMs;
            options.fileFlags = VoxtralFileFlags.UseWordMetadata;
            return options;
        }


        public ObservableCollection<iTextSegmentBase> segments { get; }

        private void addWord(ReadOnlySpan<byte> utf8, in WordMetadata meta)
        {
            currentSegment.addWord(utf8, in meta, this);
        }

        /// <summary>
        /// Called on the engine thread. A begin edge posts the add once. An end edge posts a copy
        /// that replaces the last list item, then clears the live segment. The copy is taken before
        /// the clear, and posts run in order, so each replace follows its add.
        /// </summary>
        private void segmentEdge(bool begin)
        {
            if (begin)
            {
                if (!currentSegmentAdded)
                {
                    dispatcher.BeginInvoke(pfnAddCurrent);
                    currentSegmentAdded = true;
                }
            }
            else
            {
                dispatcher.BeginInvoke(pfnReplaceLast, currentSegment.immutableCopy());
                currentSegmentAdded = false;

                this.currentSegment.clear(this);
            }
        }

        private void addCurrentSegment()
        {
            EngineCommon.Views.SegmentAutoScroll.addingItem(this);
            segments.Add(currentSegment);
        }

        private void replaceLastSegment(iTextSegmentBase immutable)
        {
            EngineCommon.Views.SegmentAutoScroll.addingItem(this);
            // Relies on the last item being the live segment added by the earlier begin edge.
            segments[segments.Count - 1] = immutable;
        }

        public FileProgressVM fileProgress { get; }

        /// <summary>
        /// The speed is audio duration divided by wall time. Example: 10 minutes of audio
        /// transcribed in 2 minutes shows "5.00".
        /// </summary>
        private void formatSummary(TimeSpan elapsed)
        {
            double audioTicks = textSink.duration.Ticks;
            double spentTicks = elapsed.Ticks;
            double realtime = audioTicks / spentTicks;
            string fileName = Path.GetFileName(this.audioPath);
            this.fileSummary = string.Format("Transcribed {0} at {1:F2} realtime speed", fileName, realtime);
        }

        public EngineCommon.ViewModels.PerformanceStatsVM performanceStats { get; }

        void iTranscribeVM.actCancel() => actCancel();
        void iTranscribeVM.actBack() => this.actBack();

#pragma warning disable CS4014
        /// <summary>
        /// When a job is running, it cancels the job, disables next and waits for the job to end,
        /// ignoring its failure, before returning the options.
        /// </summary>
        async void iTranscribeVM.actNext()
        {
            if (this.cancelJob is { } cancelJob)
            {
                Task? t = transcribeTask;
                cancelJob.Cancel();
                this.nextButtonEnabled = false;
                this.NotifyOfPropertyChange(nameof(nextButtonEnabled));
                await TranscribeFileUtils.ignoreFails(t);
            }

            this.savePreferences();
            this.tcsResult.TrySetResult(this.makeFileOptions());
        }
#pragma warning restore CS4014

        /// <summary>
        /// Only plain text of all segments is supported; other requests throw. The text of each
        /// segment is appended in list order and put on the clipboard.
        /// </summary>
        void iTranscribeVM.copyText(bool formatted, eCopySource what, TranscribedSegment? segment)
        {
            if (formatted || what != eCopySource.All)
                throw new NotImplementedException();

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (iTextSegmentBase item in segments)
                item.appendText(sb);

            string text = sb.ToString();
            System.Windows.Clipboard.SetText(text);
        }

        void iTranscribeVM.advancedOptions() => throw new NotSupportedException();

        public void Dispose()
        {
            this.taskReg.Dispose();
            this.performanceStats.Dispose();
        }

        protected override void savePreferences()
        {
            base.savePreferences();
            scriptFilter.saveSelection();
            // Stores the milliseconds form, so zero seconds is saved as 65535.
            EngineCommon.RegistryExt.setDword(owner.registryKey, "maxSegmentSilence", (int)maxSegmentSilenceMs);
        }

        /// <summary>
        /// Adapts engine callbacks to the view model. `cancelToken` is set for each job and polled
        /// by the engine through `shouldCancel`.
        /// </summary>
        private sealed class TextSink : iTextSink
        {
            public CancellationToken cancelToken;
            private readonly VoxtralTestVM owner;

            public TextSink(VoxtralTestVM owner)
            {
                this.owner = owner;
            }

            bool iTextSink.shouldCancel => this.cancelToken.IsCancellationRequested;
            void iTextSink.word(uint sn, ReadOnlySpan<byte> utf8, in WordMetadata meta) => owner.addWord(utf8, in meta);
            void iTextSink.segmentEdge(bool begin, TimeSpan timestamp) => owner.segmentEdge(begin);
            /// <summary>
            /// Only segment, word and file-begin callbacks are requested, so these token and progress
            /// callbacks are not expected.
            /// </summary>
            void iTextSink.textToken(uint sn, ReadOnlySpan<byte> utf8, float prob, bool validUtf8) => throw new NotSupportedException();
            void iTextSink.specialToken(uint sn, SpecialToken known, float prob, ushort raw) => throw new NotSupportedException();
            TextCallbackFlags iTextSink.callbackFlags => TextCallbackFlags.Segments | TextCallbackFlags.Words | TextCallbackFlags.FileBegin;

            public TimeSpan duration { get; private set; }

            void iTextSink.onAudioInfo(EngineCommon.Audio.iAudioTrack audioTrack, EngineCommon.Progress.iFileProgress fileProgress) => owner.fileProgress.setSource(fileProgress);
            /// <summary>
            /// Always picks the track at index 0.
            /// </summary>
            int iTextSink.selectAudioTrack(EngineCommon.Audio.iAudioTrack[] tracks) => 0;
            /// <summary>
            /// Saved for the realtime figure in `formatSummary`.
            /// </summary>
            void iTextSink.onFileBegin(TimeSpan duration) => this.duration = duration;
            void iTextSink.progressAudio(TimeSpan completed) => throw new NotSupportedException();
            void iTextSink.progressLanguage(TimeSpan completed) => throw new NotSupportedException();
        }
    }
}
