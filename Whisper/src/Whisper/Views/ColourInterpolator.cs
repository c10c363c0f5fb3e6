/*
 * Maps a probability to a display colour by interpolating in HSV space between a pinkish colour
 * for unlikely values and a light green for probable ones, then converting back to RGB.
 */
using System.Numerics;
using static EngineCommon.EngineFactory;

namespace Whisper.Views;

static class ColourInterpolator
{
    private const uint rgbProbable = 0xAAFFCC; // light green
    private const uint rgbUnlikely = 0xFF8877; // pinkish

    private static readonly Vector3 probable = hsvFromRgb(rgbProbable);
    private static readonly Vector3 unlikely = hsvFromRgb(rgbUnlikely);

    public static uint colour(float prob)
    {
        Vector3 hsv = hsvInterpolate(unlikely, probable, prob);
        return rgbFromHsv(hsv);
    }
}
