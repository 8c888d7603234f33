// Stand-in for Synetro's SynetroPlayerPrefs: ints and strings kept as TactilePlayerPrefs keeps them.
public static class SynetroPlayerPrefs
{
	public static string GetString(string key, string defaultValue = "")
	{
		return TactilePlayerPrefs.GetString(key, defaultValue);
	}

	public static void SetString(string key, string value)
	{
		TactilePlayerPrefs.SetString(key, value);
	}

	public static int GetInt(string key, int defaultValue = 0)
	{
		return TactilePlayerPrefs.GetInt(key, defaultValue);
	}

	public static void SetInt(string key, int value)
	{
		TactilePlayerPrefs.SetInt(key, value);
	}
}
