using System;
using System.Globalization;
using Microsoft.Win32;
using Whisper;

namespace EngineCommon
{
	/// <summary>
	/// Typed registry values. Booleans are REG_DWORD 0 or 1, floating point values invariant
	/// strings; a missing value, or one of another type, reads as null.
	/// </summary>
	public static class RegistryExt
	{
		const string valLanguage = "language";
		const string valLoggingFlags = "dbgLoggingFlags";

		public static bool getBool(this RegistryKey key, string name) => key.getBoolEx(name) ?? false;

		public static void setBool(this RegistryKey key, string name, bool value) => key.SetValue(name, value ? 1 : 0, RegistryValueKind.DWord);

		public static bool getBoolDefaultTrue(this RegistryKey key, string name) => key.getBoolEx(name) ?? true;

		public static void setBoolDefaultTrue(this RegistryKey key, string name, bool value) => key.setBool(name, value);

		public static bool? getBoolEx(this RegistryKey key, string name) => key.getDword(name) is int i ? i != 0 : null;

		public static void setBoolEx(this RegistryKey key, string name, bool value) => key.setBool(name, value);

		public static int? getDword(this RegistryKey key, string name) => key.GetValue(name) as int?;

		public static void setDword(this RegistryKey key, string name, int value) => key.SetValue(name, value, RegistryValueKind.DWord);

		public static void setDword(this RegistryKey key, string name, uint value) => key.setDword(name, unchecked((int)value));

		public static string? getString(this RegistryKey key, string name) => key.GetValue(name) as string;

		public static void setString(this RegistryKey key, string name, string value) => key.SetValue(name, value, RegistryValueKind.String);

		public static double? getDouble(this RegistryKey key, string name)
			=> double.TryParse(key.getString(name), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : null;

		public static void setDouble(this RegistryKey key, string name, double value) => key.setString(name, value.ToString(CultureInfo.InvariantCulture));

		public static float? getSingle(this RegistryKey key, string name)
			=> float.TryParse(key.getString(name), NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : null;

		public static void setSingle(this RegistryKey key, string name, float value) => key.setString(name, value.ToString(CultureInfo.InvariantCulture));

		/// <summary>
		/// The language code, kept packed as WhisperUtils.languageId packs it.
		/// </summary>
		public static string? getLanguage(this RegistryKey key)
			=> key.getDword(valLanguage) is int i ? WhisperUtils.languageId(unchecked((uint)i)) : null;

		public static void setLanguage(this RegistryKey key, string id) => key.setDword(valLanguage, WhisperUtils.languageId(id));

		/// <summary>
		/// Null for a missing value, and for a number that names no member of T.
		/// </summary>
		public static T? getEnum<T>(this RegistryKey key, string name) where T : struct, Enum
		{
			if(key.getDword(name) is int i)
				foreach(T value in Enum.GetValues<T>())
					if(Convert.ToInt32(value) == i)
						return value;
			return null;
		}

		public static void deleteValue(this RegistryKey key, string name) => key.DeleteValue(name, false);

		/// <summary>
		/// Adds the engine debug logging flags kept in the application key, the REG_DWORD
		/// "dbgLoggingFlags", to the options.
		/// </summary>
		public static void applyRegistryLoggingFlags(TranscribeOptions options)
		{
			if(WhisperRegistry.key.getDword(valLoggingFlags) is int flags)
				options.debugLoggingFlags |= (eDebugLoggingFlags)(ushort)flags;
		}
	}
}
