/*
 * Returns fixed English loading text for New York and Rio; any other theme gets plain "Loading".
 */
using UnityEngine;

public static class ThemeLocalizations
{
	// Loading Texts
	public static string LoadingText(ThemeTypes theme)
	{
		switch (theme)
		{
		case ThemeTypes.NewYork:
			return "Loading New York";
		case ThemeTypes.Rio:
			return "Loading Rio de Janeiro";
		}
		
		return "Loading";
	}
}
