/*
 * Writes recognized speech segments to disk as plain text, timestamped text, SubRip or WebVTT. The
 * UI picks a TextDestinationItem from supportedFormats and calls createFile with the chosen path,
 * and the factory builds a writer that opens the file at once. The caller then feeds segments
 * through iTextDestination.addSegment and finally disposes the writer, which flushes and closes
 * the file.
 */
using System;
using System.IO;
using System.Text;

namespace EngineCommon
{
    // A data model type, ToString() is used for combo box items.
    // This also holds a factory method for the UI file save dialog.
    public sealed class TextDestinationItem
    {
        /// <summary>
        /// Set for the three formats that print segment times; only the plain text entry leaves it
        /// false.
        /// </summary>
        public readonly bool requiresWordTimestamps;
        public readonly string fileExtension;
        readonly string description;
        readonly Func<string, iTextDestination> factory;

        public override string
        ToString() => description;

        public iTextDestination
        createFile(string path) => factory(path);

        private TextDestinationItem
        (string description, string ext, bool timestamps, Func<string, iTextDestination> factory)
        {
            this.description = description;
            fileExtension = ext;
            requiresWordTimestamps = timestamps;
            this.factory = factory;
        }

        /// <summary>
        /// Both text entries share the txt extension, so the extension alone does not tell them
        /// apart.
        /// </summary>
        public static readonly TextDestinationItem[] supportedFormats =
        {
            new TextDestinationItem("UTF-8 text file", "txt", false, path => new TextFileWriter(path, false)),
            new TextDestinationItem("Text with timestamps", "txt", true, path => new TextFileWriter(path, true)),
            new TextDestinationItem("SubRip subtitles", "srt", true, path => new SubRipWriter(path)),
            new TextDestinationItem("WebVTT subtitles", "vtt", true, path => new WebVTTWriter(path)),
        };
    }

    // UTF-8 with BOM
    abstract class TextWriterBase : iTextDestination, IDisposable
    {
        protected readonly StreamWriter writer;

        protected abstract void addSegment(iTextSegment segment);

        /// <summary>
        /// The explicit interface member forwards to the protected override, so callers outside the
        /// hierarchy must go through iTextDestination.
        /// </summary>
        void iTextDestination.addSegment(iTextSegment segment) => addSegment(segment);

        public TextWriterBase(string path, bool bom)
        {
            // File.Create overwrites an existing file. If building the encoding or writer throws,
            // the catch closes the stream so the file handle is not leaked.
            FileStream fileStream = File.Create(path);
            try
            {
                var encoding = new UTF8Encoding(bom, throwOnInvalidBytes: true);
                writer = new StreamWriter(fileStream, encoding);
            }
            catch
            {
                fileStream.Dispose();
                throw;
            }
        }

        void IDisposable.Dispose()
        {
            writer.Flush();
            writer.Dispose(); // StreamWriter always closes the file.
        }

        protected void
        printTime(TimeSpan time, bool comma)
        {
            // Days are folded into hours so long spans keep counting: 1 day 2 h 3 min 4 s 5 ms
            // prints 26:03:04,005 with comma and 26:03:04.005 without; checked throws
            // OverflowException rather than wrapping.
            int hours = checked(time.Days * 24 + time.Hours);
            char sep = comma ? ',' : '.';
            writer.Write("{0:00}:{1:00}:{2:00}{3}{4:000}",
                         hours, time.Minutes, time.Seconds, sep, time.Milliseconds);
        }
    }

    sealed class TextFileWriter : TextWriterBase
    {
        readonly bool timestamps;

        public TextFileWriter(string path, bool timestamps) : base(path, bom: true)
        {
            this.timestamps = timestamps;
        }

        protected override void
        addSegment(iTextSegment seg)
        {
            // Timestamped lines look like [00:00:01.000 --> 00:00:02.500] followed by two spaces
            // and the text; empty segments still produce a line.
            if(timestamps)
            {
                writer.Write('[');
                printTime(seg.start, comma: false);
                writer.Write(" --> ");
                printTime(seg.end, comma: false);
                writer.Write("]  ");
            }

            writer.WriteLine(seg.segmentText);
        }
    }

    sealed class SubRipWriter : TextWriterBase
    {
        // Cues are numbered from 1.
        int counter = 0;

        public SubRipWriter(string path) : base(path, bom: true)
        {
        }

        protected override void
        addSegment(iTextSegment seg)
        {
            // Empty segments are skipped before the counter moves, so cue numbers stay
            // consecutive.
            if(seg.isTextEmpty)
                return;

            counter++;
            writer.WriteLine(counter);
            printTime(seg.start, comma: true);
            writer.Write(" --> ");
            printTime(seg.end, comma: true);
            writer.WriteLine();
            writer.WriteLine(seg.segmentText);
            writer.WriteLine();
        }
    }

    sealed class WebVTTWriter : TextWriterBase
    {
        // https://www.w3.org/TR/webvtt1/
        public WebVTTWriter(string path) : base(path, bom: true)
        {
            // The header and its blank line are written once, before any cue.
            writer.WriteLine("WEBVTT");
            writer.WriteLine();
        }

        protected override void
        addSegment(iTextSegment seg)
        {
            if(seg.isTextEmpty)
                return;

            printTime(seg.start, comma: false);
            writer.Write(" --> ");
            printTime(seg.end, comma: false);
            writer.WriteLine();
            writer.WriteLine(seg.segmentText);
            writer.WriteLine();
        }
    }
}
