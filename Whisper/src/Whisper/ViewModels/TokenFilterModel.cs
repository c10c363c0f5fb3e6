/*
 * Converts live token filter settings to and from values under a Filters subkey. TryLoad gives
 * null when the base key or subkey is absent, and load substitutes defaults in that case. Save
 * writes every field and removes any threshold that has no value.
 */
using System;
using EngineCommon;
using Microsoft.Win32;
using Whisper.Capture;

namespace Whisper.ViewModels;

internal static class TokenFilterModel
	{
	private const string subkey = "Filters";
	public static LiveTokensFilters? tryLoad (RegistryKey? baseKey)
		{
		using (RegistryKey? key = baseKey?.OpenSubKey (subkey)) {
			if (key == null) return null;

			bool zeroDuration = key.getBool (nameof (zeroDuration));
			float? textProbability = key.getSingle (nameof (textProbability));
			float? tokenProbability = key.getSingle (nameof (tokenProbability));
			float? textVad = key.getSingle (nameof (textVad));
			float? tokenVad = key.getSingle (nameof (tokenVad));
			return new LiveTokensFilters (zeroDuration, textProbability, tokenProbability, textVad, tokenVad);
			}
		}

	public static LiveTokensFilters load (RegistryKey? baseKey) => tryLoad (baseKey) ?? LiveTokensFilters.defaults();

	public static void save (in this LiveTokensFilters filters, RegistryKey baseKey)
		{
		RegistryKey key = baseKey.CreateSubKey (subkey, true)!;

		void setFloat (string name, float? val)
			{
			if (!val.HasValue)
				{ key.deleteValue (name); return; }

			float rval = val.Value;
			// Rounds to three decimal places before storing, e.g. 0.12345 becomes 123.45, rounds
			// to 123, and is stored as 0.123.
			rval = MathF.Round (rval * 1000f) / 1000f;
			key.setSingle (name, rval);
			}

		try {
			key.setBool (nameof (filters.zeroDuration), filters.zeroDuration);
			setFloat (nameof (filters.textProbability), filters.textProbability);
			setFloat (nameof (filters.tokenProbability), filters.tokenProbability);
			setFloat (nameof (filters.textVad), filters.textVad);
			setFloat (nameof (filters.tokenVad), filters.tokenVad);
			}
		finally {
			// Releases the subkey even if a write throws.
			key?.Dispose();
			}
		}
	}
