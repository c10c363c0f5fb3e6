using Microsoft.Win32;

namespace TranscribeFile.ViewModels {
	using EngineCommon;

	/// <summary>
	/// The sample file of the test views, kept in this program's registry key.
	/// </summary>
	static class Preferences {
		const string valTestAudio = "testAudio";

		/// <summary>
		/// The sample file of the test views; null when none was saved.
		/// </summary>
		public static string? loadTestAudio( RegistryKey key ) => key.getString( valTestAudio );

		public static void saveTestAudio( RegistryKey key, string path ) => key.setString( valTestAudio, path );
	}
}
