using System.Collections.Generic;

namespace EngineCommon.BackEnd
{
	/// <summary> How a hotkey reads: plain text and symbol-font pieces, and the device it is on, if any </summary>
	public sealed class HotkeyText
	{
		public readonly struct Slice
		{
			public readonly string text;
			/// <summary> Drawn with the symbol font </summary>
			public readonly bool isSymbol;

			public Slice(string text, bool isSymbol)
			{
				this.text = text;
				this.isSymbol = isSymbol;
			}
		}

		public IReadOnlyList<Slice> slices { get; }
		public string? device { get; }

		public HotkeyText(IReadOnlyList<Slice> slices, string? device)
		{
			this.slices = slices;
			this.device = device;
		}
	}
}
