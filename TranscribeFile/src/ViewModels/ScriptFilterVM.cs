using System.Linq;
using Microsoft.Win32;

namespace TranscribeFile.ViewModels {
	using EngineCommon;
	using EngineCommon.ViewModels;
	using Voxtral;

	/// <summary>
	/// The script filter of the Voxtral test, kept in this program's registry key.
	/// </summary>
	public sealed class ScriptFilterVM {
		const string valName = "scriptFilter";
		readonly RegistryKey key;

		internal ScriptFilterVM( RegistryKey key ) {
			this.key = key;
			items = EnumItem<ScriptFilter>.reflect();
			// A saved value that names no filter falls back to the first one
			var saved = key.getEnum<ScriptFilter>( valName );
			selectedItem = items.FirstOrDefault( i => i.value == saved ) ?? items[ 0 ];
		}

		public EnumItem<ScriptFilter>[] items { get; }
		public EnumItem<ScriptFilter> selectedItem { get; set; }

		internal void saveSelection() => key.setDword( valName, (int)selectedItem.value );
	}
}
