using System;
using System.Text;

namespace EngineCommon.ViewModels;

internal static class CommaLineSplit
{
    /// <summary>
    /// Tracks the candidate split position nearest to one ideal cut point in a line.
    /// </summary>
    struct SplitInfo
    {
        readonly int ideal;
        int m_found;
        int foundDistance;

        public int found { get => m_found; private set => m_found=value; }

        public SplitInfo(int lineStart, int lineLength, int pieces, int i)
        {
            // Ideal cut i of pieces, e.g. start 10, length 90, pieces 3, i 0 gives 10 + 30 = 40;
            // checked so overflow throws rather than wrapping.
            ideal = checked(lineStart + (int)Math.Round((lineLength * (i + 1.0)) / pieces));
            found = -1;
            foundDistance = int.MaxValue;
        }

        public void update(int loc)
        {
            int d = Math.Abs(checked(loc - ideal));
            // Strict less-than keeps the earliest location on a tie; found stays -1 when update is
            // never called.
            if ( d < foundDistance )
            {
                foundDistance = d;
                found = loc;
            }
        }
    }

    /// <summary>
    /// Breaks the text of sb from lineStart into pieces after the commas nearest to even cut
    /// points, replacing the space after each comma. False, with sb unchanged, when a cut finds no
    /// comma or shares one with another cut.
    /// </summary>
    public static bool split(StringBuilder sb, int lineStart, int pieces)
    {
        var cuts = new SplitInfo[pieces - 1];
        for (int i = 0; i < cuts.Length; i++)
            cuts[i] = new SplitInfo(lineStart, sb.Length - lineStart, pieces, i);
        for (int loc = lineStart + 1; loc < sb.Length; loc++)
            if (sb[loc] == ' ' && sb[loc - 1] == ',')
                for (int i = 0; i < cuts.Length; i++)
                    cuts[i].update(loc);
        int prev = -1;
        foreach (var cut in cuts)
        {
            if (cut.found <= prev)
                return false;
            prev = cut.found;
        }
        foreach (var cut in cuts)
            sb[cut.found] = '\n';
        return true;
    }
}
