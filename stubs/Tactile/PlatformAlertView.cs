// Stand-in for the maker's native alert dialog: records the alert and answers, a frame later, as the device does when the user dismisses it (the cancel button, or the other button while a test sets AnswerOther).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class PlatformAlertView
{
	public enum ButtonSelection
	{
		CancelButtonSelected = 0,
		OtherButtonSelected = 1
	}

	public static readonly List<string> Shown = new List<string>();
	public static bool AnswerOther;

	public static IEnumerator Show(GameDirector director, string title, string message, string cancelButton)
	{
		return Show(director, title, message, cancelButton, null, null);
	}

	public static IEnumerator Show(GameDirector director, string title, string message, string cancelButton, string otherButton, Action<int> callback)
	{
		Shown.Add(title + ": " + message);
		Debug.Log("Alert: " + title + ": " + message + " [" + cancelButton + (otherButton != null ? "|" + otherButton : string.Empty) + "]");
		yield return null;
		if (callback != null)
		{
			callback((int)(AnswerOther ? ButtonSelection.OtherButtonSelected : ButtonSelection.CancelButtonSelected));
		}
	}
}
