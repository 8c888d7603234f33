/*
 * Bridges NGUI localization to Language. A key with exactly one colon is split into two arguments;
 * for any other key, only the text before the first colon is used.
 */
using UnityEngine;

public class NGUILocalizationImpl : NGUILocalizationInterface
{
	public NGUILocalizationImpl()
	{

	}

	override public string Get(string key)
	{
		string[] tokens = key.Split(new char[] { ':' });

		if (tokens.Length == 2)
		{
			return Language.Get(tokens[0], tokens[1]);
		}
		else
		{
			return Language.Get(tokens[0]);
		}
	}

	override public Object GetAsset(string name, System.Type type)
	{
		return Language.GetAsset(name, type);
	}
}
