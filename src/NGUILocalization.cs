using UnityEngine;

/// <summary>
/// The localization NGUI widgets read their keys through; without a provider the key itself is
/// shown.
/// </summary>
public static class NGUILocalization
{
	public static NGUILocalizationInterface Localization { get; set; }

	public static string Get(string key)
	{
		if (Localization == null)
		{
			return key;
		}
		return Localization.Get(key);
	}
}
