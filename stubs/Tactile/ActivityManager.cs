// Stand-in for the maker's Android activity bridge: resume / new-intent / open-url events, raised by the device side (OnResume, OnNewIntent, OnOpenUrl).
using System;

public static class ActivityManager
{
	public static event Action onResumeEvent;
	public static event Action onNewIntentEvent;
	public static event Action<string> onOpenUrlEvent;

	private static int ignoreNextResume;
	private static bool newIntentSinceResume;
	private static bool adIsVisible;

	/// <summary>
	/// While pushed (an ad or other activity is in front of the game), coming back to the game
	/// raises no resume event, unless a new intent arrived first.
	/// </summary>
	public static void PushIgnoreNextOnResumeEventIfNoNewIntent()
	{
		ignoreNextResume++;
	}

	public static void PopIgnoreNextOnResumeEventIfNoNewIntent()
	{
		if (ignoreNextResume > 0)
		{
			ignoreNextResume--;
		}
	}

	public static void SetAdIsVisible(bool visible)
	{
		adIsVisible = visible;
	}

	public static void OnNewIntent()
	{
		newIntentSinceResume = true;
		if (onNewIntentEvent != null)
		{
			onNewIntentEvent();
		}
	}

	public static void OnResume()
	{
		bool ignore = ignoreNextResume > 0 && !newIntentSinceResume;
		newIntentSinceResume = false;
		if (!ignore && onResumeEvent != null)
		{
			onResumeEvent();
		}
	}

	public static void OnOpenUrl(string url)
	{
		if (onOpenUrlEvent != null)
		{
			onOpenUrlEvent(url);
		}
	}
}
