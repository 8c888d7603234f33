using System;
using System.Collections;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Strings of the device language, read from the TextAsset Localization/&lt;SystemLanguage&gt;
/// (a flat JSON object of key to text), with English as the fallback. A key without a text is
/// returned as it is.
/// </summary>
public static class Language
{
	public static event Action LanguageUpdated;

	private const string FallbackLanguage = "English";

	private static Hashtable strings;
	private static string languageName;
	private static CultureInfo cultureInfo;

	public static CultureInfo CultureInfo
	{
		get
		{
			if (cultureInfo == null)
			{
				cultureInfo = (CultureInfo)CultureInfo.InvariantCulture.Clone();
				cultureInfo.NumberFormat.NumberGroupSeparator = ThousandSeperator;
			}
			return cultureInfo;
		}
	}

	public static string ThousandSeperator
	{
		get { return ","; }
	}

	/// <summary>
	/// With arguments, the text is a format string filled with them.
	/// </summary>
	public static string Get(string key, params object[] args)
	{
		if (key == null)
		{
			return string.Empty;
		}

		LoadIfNeeded();
		string text = strings[key] as string;
		if (text == null)
		{
			text = key;
		}

		return args != null && args.Length > 0 ? string.Format(text, args) : text;
	}

	public static string FormatNumber(int number)
	{
		return number.FormatNumber(false);
	}

	public static UnityEngine.Object GetAsset(string name)
	{
		return GetAsset(name, typeof(UnityEngine.Object));
	}

	/// <summary>
	/// The asset of the current language under Localization/&lt;language&gt;/, or null when that
	/// language has none.
	/// </summary>
	public static UnityEngine.Object GetAsset(string name, Type type)
	{
		LoadIfNeeded();
		return Resources.Load("Localization/" + languageName + "/" + name, type);
	}

	static void LoadIfNeeded()
	{
		if (strings != null)
		{
			return;
		}

		languageName = Application.systemLanguage.ToString();
		strings = Load(languageName);
		if (strings == null)
		{
			languageName = FallbackLanguage;
			strings = Load(languageName);
		}
		if (strings == null)
		{
			strings = new Hashtable();
		}

		if (LanguageUpdated != null)
		{
			LanguageUpdated();
		}
	}

	static Hashtable Load(string language)
	{
		TextAsset asset = Resources.Load("Localization/" + language, typeof(TextAsset)) as TextAsset;
		if (asset == null || string.IsNullOrEmpty(asset.text))
		{
			return null;
		}
		return MiniJsonExtensions.hashtableFromJson(asset.text);
	}
}
