using UnityEngine;

public abstract class NGUILocalizationInterface
{
	public abstract string Get(string key);

	public abstract Object GetAsset(string name, System.Type type);

	/// <summary>
	/// Makes every UILocalize label read its key again.
	/// </summary>
	public void LanguageUpdated()
	{
		foreach (UILocalize localize in Object.FindObjectsOfType<UILocalize>())
		{
			localize.SendMessage("OnLocalize", SendMessageOptions.DontRequireReceiver);
		}
	}
}
