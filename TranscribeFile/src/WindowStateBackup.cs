using System;
using System.Windows;

namespace TranscribeFile {
	/// <summary>
	/// Saves the size and resize mode of a window; Dispose restores them.
	/// </summary>
	sealed class WindowStateBackup: IDisposable {
		public WindowStateBackup( Window window ) {
			this.window = window;
			resizeMode = window.ResizeMode;
			sizeToContent = window.SizeToContent;
			minWidth = window.MinWidth;
			minHeight = window.MinHeight;
			width = window.Width;
			height = window.Height;
		}

		public void Dispose() {
			window.ResizeMode = resizeMode;
			window.MinWidth = minWidth;
			window.MinHeight = minHeight;
			window.Width = width;
			window.Height = height;
			// Last, so a window sized to its content measures it again
			window.SizeToContent = sizeToContent;
		}

		readonly Window window;
		readonly ResizeMode resizeMode;
		readonly SizeToContent sizeToContent;
		readonly double minWidth, minHeight, width, height;
	}
}
