/*
 * UI helpers that format a byte as a percentage, measure text width in a control's font, turn a
 * code point into a string, and log a failure before showing it in a warning box.
 */
using System;
using System.Collections.Generic;
using Cgml;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EngineCommon.Views
{
	public static class ViewUtils
	{
		public static string formatPercentage(byte val)
		{
			float scaled = val;
			// Maps 0–255 onto 0–100: 128 gives 50.196, shown as 50%. Values up to 25 keep one
			// decimal, e.g. 3 gives 1.2%.
			scaled *= 100f / 255;

			if (val > 25) {
				int round = (int)Math.Round(scaled);
				return $"{round}%";
			}

			return $"{scaled:F1}%";
		}

		public static double maximumItemWidth(Control control, IEnumerable<string> items)
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			Typeface type = new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch);
			double fontSize = control.FontSize;
			// Scaling by PixelsPerDip matches the monitor's DPI. An empty sequence returns 0.
			double dpi = VisualTreeHelper.GetDpi(control).PixelsPerDip;

			double max = 0;

			foreach (string str in items) 
			{
				var ftext = new FormattedText(str, culture, FlowDirection.LeftToRight, type, fontSize, Brushes.Black, dpi);
				max = Math.Max(max, ftext.Width);
			}

			return max;
		}

		public static string iconString(uint symbol)
		{
			if (symbol <= 0xFFFF)
			{
				return new string((char)symbol, 1);
			}

			// Code points above 0xFFFF become a UTF-16 surrogate pair. For example, 0x1F600 leaves
			// 0xF600, which splits into 0xD83D and 0xDE00.
			uint value = symbol - 0x10000;

			uint hi = (value >> 10) + 0xD800;
			uint lo = (value & 0x3FF) + 0xDC00;

			char c1 = checked((char)hi);
			char c2 = (char)lo;

			return new string(new char[] { c1, c2 });
		}

		public static void reportFail(DependencyObject view, Exception fail, string title, string extra = null)
		{
			Logger.logWarning(fail, title);

			Window parent = Window.GetWindow(view);

			// Present verbose and detailed information to the user if needed
			string message = fail.Message.Trim();
			// Extra context, when given, goes on its own line above the trimmed exception message.
			if (!string.IsNullOrWhiteSpace(extra))
				message = extra + "\n" + message;

			MessageBox.Show(parent, message, title, MessageBoxButton.OK, MessageBoxImage.Warning);
		}
	}
}
