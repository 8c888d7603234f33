using System;

/// <summary>
/// The Language key of an enum member's display text.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class LanguageKeyAttribute : Attribute
{
	public LanguageKeyAttribute(string key)
	{
		Key = key;
	}

	public string Key { get; private set; }
}
