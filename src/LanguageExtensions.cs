/*
 * Formats integers with Language.CultureInfo; in kilo form, 12345 becomes 12K.
 */
using UnityEngine;

public static class LanguageExtensions
{
	public static string FormatNumber(this int number, bool showKiloPrefix)
	{
		return number.ToString(showKiloPrefix ? "#,##0,K" : "N0", Language.CultureInfo);
	}
}
