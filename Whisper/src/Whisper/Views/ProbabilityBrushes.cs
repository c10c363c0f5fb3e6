/*
 * Turns a probability into a frozen solid brush built from ColourInterpolator's packed colour,
 * caching one brush per colour so repeated values share an instance.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace Whisper.Views
{
  internal static class ProbabilityBrushes
  {
    private static readonly Dictionary<uint, Brush> dict = new Dictionary<uint, Brush>();

    public static Brush brush(float prob)
    {
      uint argb = ColourInterpolator.colour(prob);
      if (dict.TryGetValue(argb, out Brush brush))
        return brush;
      // The alpha byte is dropped, so the brush is always opaque.
      byte r = checked((byte)((argb >> 16) & 0xff));
      byte g = checked((byte)((argb >> 8) & 0xff));
      byte b = checked((byte)((argb >> 0) & 0xff));
      brush = new SolidColorBrush(Color.FromRgb(r, g, b));
      brush.Freeze();
      dict[argb] = brush;
      return brush;
    }

    public static Brush percentage(byte val)
    {
      // The constant is 1/255, so 255 maps to 1.0 and 0 maps to 0.
      return brush(0.00392156862745098f * val);
    }
  }
}
