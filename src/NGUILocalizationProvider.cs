/*
 * Installs the Language-backed localizer into NGUI and forwards language changes to it; each Init
 * call adds another subscription.
 */
using UnityEngine;

public static class NGUILocalizationProvider
{
	public static void Init()
	{
		NGUILocalization.Localization = new NGUILocalizationImpl();
		Language.LanguageUpdated += LanguageUpdated;
	}

	private static void LanguageUpdated()
	{
		NGUILocalization.Localization.LanguageUpdated();
	}
}
