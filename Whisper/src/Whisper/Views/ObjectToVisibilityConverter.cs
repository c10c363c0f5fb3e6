/*
 * Maps any non-null binding value to Visible and null to Collapsed, or to Hidden when hide is set
 * so the element keeps its layout space; converting back throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Text;

namespace Whisper.Views
{
  public sealed class ObjectToVisibilityConverter : IValueConverter
  {
    public bool hide { get; set; }

    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value != null)
        return Visibility.Visible;
      return hide ? Visibility.Hidden : Visibility.Collapsed;
    }
    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
