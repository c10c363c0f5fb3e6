using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace EngineCommon.Views
{
	/// <summary> Bounds of a window in its normal state, kept in the registry as four doubles </summary>
	public sealed class WindowPosition
	{
		readonly double left, top, width, height;

		/// <summary> Takes the restore bounds, so a maximized window keeps its normal place </summary>
		public WindowPosition(Window window)
		{
			Rect rect = window.RestoreBounds;
			left = rect.Left;
			top = rect.Top;
			width = rect.Width;
			height = rect.Height;
		}

		WindowPosition(ReadOnlySpan<double> values)
		{
			left = values[0];
			top = values[1];
			width = values[2];
			height = values[3];
		}

		/// <summary> Null when the value is missing or has another size </summary>
		public static WindowPosition? load(RegistryKey key, string name)
		{
			if (key.GetValue(name) is not byte[] bytes || bytes.Length != 4 * sizeof(double))
				return null;
			return new WindowPosition(MemoryMarshal.Cast<byte, double>((ReadOnlySpan<byte>)bytes));
		}

		public void save(RegistryKey key, string name)
		{
			ReadOnlySpan<double> values = stackalloc double[4] { left, top, width, height };
			key.SetValue(name, MemoryMarshal.AsBytes(values).ToArray(), RegistryValueKind.Binary);
		}

		/// <summary> Moves and sizes the window, then brings it back onto the screens if they have changed since </summary>
		public void apply(Window window)
		{
			window.WindowStartupLocation = WindowStartupLocation.Manual;
			window.Left = left;
			window.Top = top;
			window.Width = width;
			window.Height = height;
			window.moveIntoScreen();
		}
	}
}
