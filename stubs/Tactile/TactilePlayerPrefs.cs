// Stand-in for the maker's TactilePlayerPrefs: PlayerPrefs with bools, and "secured" strings kept under their own key prefix.
using UnityEngine;

public static class TactilePlayerPrefs
{
	private const string SecuredPrefix = "secured.";

	public static string GetString(string key, string defaultValue = "")
	{
		return PlayerPrefs.GetString(key, defaultValue);
	}

	public static void SetString(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
	}

	public static int GetInt(string key, int defaultValue = 0)
	{
		return PlayerPrefs.GetInt(key, defaultValue);
	}

	public static void SetInt(string key, int value)
	{
		PlayerPrefs.SetInt(key, value);
	}

	public static bool GetBool(string key, bool defaultValue = false)
	{
		return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
	}

	public static void SetBool(string key, bool value)
	{
		PlayerPrefs.SetInt(key, value ? 1 : 0);
	}

	public static string GetSecuredString(string key, string defaultValue = "")
	{
		return PlayerPrefs.HasKey(SecuredPrefix + key) ? PlayerPrefs.GetString(SecuredPrefix + key) : defaultValue;
	}

	public static void SetSecuredString(string key, string value)
	{
		PlayerPrefs.SetString(SecuredPrefix + key, value);
	}

	public static bool HasKey(string key)
	{
		return PlayerPrefs.HasKey(key) || PlayerPrefs.HasKey(SecuredPrefix + key);
	}

	public static void DeleteKey(string key)
	{
		PlayerPrefs.DeleteKey(key);
		PlayerPrefs.DeleteKey(SecuredPrefix + key);
	}
}
