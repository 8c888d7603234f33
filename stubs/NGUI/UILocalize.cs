// Stand-in for NGUI's UILocalize: sets its label's text from the localization key when started, enabled or relocalized.
using UnityEngine;

public class UILocalize : MonoBehaviour
{
	public string key;

	bool mStarted;

	protected virtual void OnEnable()
	{
		if (mStarted)
		{
			Localize();
		}
	}

	protected virtual void Start()
	{
		mStarted = true;
		Localize();
	}

	void OnLocalize()
	{
		Localize();
	}

	void Localize()
	{
		if (!enabled)
		{
			return;
		}
		UILabel label = GetComponent<UILabel>();
		if (label == null)
		{
			return;
		}
		if (string.IsNullOrEmpty(key))
		{
			key = label.text;
		}
		string value = string.IsNullOrEmpty(key) ? null : NGUILocalization.Get(key);
		if (!string.IsNullOrEmpty(value))
		{
			label.text = value;
		}
	}
}
