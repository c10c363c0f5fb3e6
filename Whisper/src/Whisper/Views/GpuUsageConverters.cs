using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Whisper.Views
{
    /// <summary> Background of a GPU load readout: green when idle, through to pink at full load </summary>
    public sealed class GpuUsageBrushConverter : IValueConverter
    {
        /// <summary> The engine reports the load in percent </summary>
        public Brush convert(float gpuUtilisation)
            => ProbabilityBrushes.brush(1.0f - Math.Clamp(gpuUtilisation / 100.0f, 0.0f, 1.0f));

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is float f ? convert(f) : Brushes.Transparent;

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    /// <summary> Text of a GPU load readout, e.g. "42%" </summary>
    public sealed class GpuUsageTextConverter : IValueConverter
    {
        public static string convert(float gpuUtilisation) => $"{gpuUtilisation:F0}%";

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is float f ? convert(f) : string.Empty;

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
