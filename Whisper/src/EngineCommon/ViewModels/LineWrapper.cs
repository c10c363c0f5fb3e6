/*
 * Formats exception messages for display. failMessage starts with the caption, cuts the message at
 * line breaks, and addSentences cuts each line after every ". " so that each sentence goes to
 * addLine. SplitInfo tracks one of several evenly spaced ideal split points and keeps the
 * candidate location closest to it.
 */
using System;
using System.Linq;
using System.Text;

namespace EngineCommon.ViewModels
{
    public static partial class LineWrapper
    {
        private struct SplitInfo
        {
            private readonly int ideal;
            public int found { readonly get; private set; }
            private int foundDistance;
            public SplitInfo(int lineLength, int pieces, int i)
            {
                // With lineLength 100 and pieces 3: i 0 gives 33.33, rounded to 33; i 1 gives
                // 66.67, rounded to 67.
                var val = lineLength * (i + 1d) / pieces;
                ideal = (int)Math.Round(val);
                found = 0;
                foundDistance = int.MaxValue;
            }
            public void update(int loc)
            {
                var distance = Math.Abs(loc - ideal);
                // Because the test is >=, a tie keeps the earlier location.
                if (distance >= foundDistance) return;
                foundDistance = distance;
                found = loc;
            }
        }


        /// <summary>
        /// Builds an error message for the UI, splitting the exception message into lines
        /// </summary>
        public static string failMessage(string what, Exception ex)
        {
            // A type initializer failure wraps the real error, so its inner message is used when
            // that message has text.
            if (ex is System.TypeInitializationException tie)
                if (!string.IsNullOrWhiteSpace(tie.InnerException?.Message))
                    ex = tie.InnerException;
            var message = ex.Message.AsSpan().Trim();
            if (message.IsEmpty) return what;
            // Capacity is rounded up to a multiple of 128: what 10 plus message 50 plus 4 is 64,
            // and (64 + 127) & ~127 is 128.
            var sb = new StringBuilder((what.Length + message.Length + 4 + 127) & ~127);
            sb.Append(what);
            while (!message.IsEmpty) // maybe two crlfs in a row
            {
                int nl = message.IndexOfAny('\r', '\n');
                if (nl < 0)
                {
                    sb.addSentences(message);
                    break;
                }
                if (0 == nl)
                {
                    message = message.TrimStart();
                    continue;
                }
                sb.addSentences(message[0..nl]);
                // Skipping the break character and then any whitespace means a "\r\n" pair or a
                // blank line adds no empty line.
                message = message[(nl + 1)..].TrimStart();
            }
            return sb.ToString();
        }

        private static void addSentences(this StringBuilder sb, ReadOnlySpan<char> line)
        {
            while(!line.IsEmpty)
            {
                int dotdot = line.IndexOf(". ".AsSpan());
                // No ". ", or one at the very start, means the rest of the line is added whole.
                // "Failed. Retry later." becomes "Failed." and "Retry later.".
                if (dotdot <= 0)
                {
                    sb.addLine(line);
                    return;
                }
                // The slice keeps the period and drops the space after it.
                sb.addLine(line[0 .. (dotdot + 1)]);
                line = line[(dotdot + 2)..].TrimStart();
            }
        }
    }
}
