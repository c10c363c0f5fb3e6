using System;
using System.Text;

namespace EngineCommon.ViewModels
{
    public static partial class LineWrapper
    {
        /// <summary>
        /// Longer lines are broken into pieces.
        /// </summary>
        const int maxLineLength = 80;

        /// <summary>
        /// Appends a line break and the line. A longer line breaks into even pieces: after commas
        /// when each cut has its own, otherwise at the spaces nearest the cuts.
        /// </summary>
        private static void addLine(this StringBuilder sb, ReadOnlySpan<char> line)
        {
            sb.Append('\n');
            int lineStart = sb.Length;
            sb.Append(line);
            int pieces = (line.Length + maxLineLength - 1) / maxLineLength;
            if (pieces < 2 || CommaLineSplit.split(sb, lineStart, pieces))
                return;
            var cuts = new SplitInfo[pieces - 1];
            for (int i = 0; i < cuts.Length; i++)
                cuts[i] = new SplitInfo(line.Length, pieces, i);
            for (int loc = 0; loc < line.Length; loc++)
                if (line[loc] == ' ')
                    for (int i = 0; i < cuts.Length; i++)
                        cuts[i].update(loc);
            // found stays 0 for a cut with no space.
            foreach (var cut in cuts)
                if (cut.found > 0)
                    sb[lineStart + cut.found] = '\n';
        }
    }
}
