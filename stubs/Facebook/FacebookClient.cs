// Stand-in for the maker's Facebook wrapper (FacebookClient, FacebookUser, FacebookRequestData): a local signed-in user, posts and requests recorded.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FacebookUser
{
	public string Id { get; set; }

	public string Name { get; set; }
}

public class FacebookRequestData
{
	public FacebookRequestData(string type)
	{
		Type = type;
	}

	public FacebookRequestData(string type, string cloudId, string facebookId)
	{
		Type = type;
		CloudId = cloudId;
		FacebookId = facebookId;
	}

	[JsonSerializable("type")]
	public string Type { get; set; }

	[JsonSerializable("cloudId")]
	public string CloudId { get; set; }

	[JsonSerializable("facebookId")]
	public string FacebookId { get; set; }
}

public class FacebookClient
{
	private const string PREFS_PERMISSIONS = "FacebookClientPermissions";

	public static readonly FacebookUser LocalUser = new FacebookUser { Id = "100000000000001", Name = "Local Player" };

	public class EditorConfig
	{
	}

	public enum AppRequestFilter
	{
		AppNonUsers
	}

	public enum AppRequestActionType
	{
		Send
	}

	private List<string> permissions;

	internal CloudClient Cloud;

	public readonly List<string> Sent = new List<string>();

	public event Action FacebookLogin;

	public FacebookClient(string appId, string appNamespace, string urlSuffix, string redirectUrl, EditorConfig editorConfig)
	{
		string persisted = PlayerPrefs.GetString(PREFS_PERMISSIONS, string.Empty);
		if (persisted.Length > 0)
		{
			permissions = new List<string>(persisted.Split(','));
		}
	}

	public bool IsSessionValid
	{
		get { return permissions != null; }
	}

	public bool HasPublishPermissions
	{
		get { return IsSessionValid && permissions.Contains("publish_actions"); }
	}

	public bool LoginInProgress { get; private set; }

	public FacebookUser CachedMe
	{
		get { return IsSessionValid ? LocalUser : null; }
	}

	/// <summary>
	/// Grants every requested read permission after one frame and shows no dialog, unlike Facebook
	/// login, where the person signs in and can decline permissions.
	/// </summary>
	public IEnumerator Login(string[] readPermissions, Action<object> callback)
	{
		LoginInProgress = true;
		yield return null;
		permissions = new List<string>(readPermissions);
		PlayerPrefs.SetString(PREFS_PERMISSIONS, string.Join(",", permissions.ToArray()));
		PlayerPrefs.Save();
		LoginInProgress = false;
		callback(null);
		if (FacebookLogin != null)
		{
			FacebookLogin();
		}
	}

	public IEnumerator ReauthorizeWithPublishPermissions(string[] publishPermissions, Action<object> callback)
	{
		yield return null;
		if (!IsSessionValid)
		{
			callback("Not logged in");
			yield break;
		}
		foreach (string permission in publishPermissions)
		{
			if (!permissions.Contains(permission))
			{
				permissions.Add(permission);
			}
		}
		PlayerPrefs.SetString(PREFS_PERMISSIONS, string.Join(",", permissions.ToArray()));
		PlayerPrefs.Save();
		callback(null);
	}

	public IEnumerator Update()
	{
		if (!IsSessionValid || Cloud == null)
		{
			yield break;
		}
		IEnumerator e = Cloud.RegisterUserCr(CachedMe);
		while (e.MoveNext())
		{
			yield return e.Current;
		}
	}

	/// <summary>
	/// Gives a blank 50 by 50 texture for any id and loads no profile picture from Facebook.
	/// </summary>
	public IEnumerator LoadPortrait(string facebookId, Action<object, Texture2D> callback)
	{
		yield return null;
		callback(null, new Texture2D(50, 50));
	}

	public void SubmitScore(int score)
	{
		if (IsSessionValid)
		{
			Sent.Add("score " + score);
		}
	}

	public IEnumerator PostLinkCr(string message, string link, Action<object> callback)
	{
		return Publish("link " + link + " " + message, callback);
	}

	public IEnumerator PostOpenGraphStoryCr(string action, string objectType, string instanceId, Dictionary<string, string> properties, Action<object> callback)
	{
		return Publish("story " + action + " " + objectType + " " + instanceId, callback);
	}

	private IEnumerator Publish(string entry, Action<object> callback)
	{
		yield return null;
		if (!HasPublishPermissions)
		{
			callback("Missing publish_actions permission");
			yield break;
		}
		Sent.Add(entry);
		callback(null);
	}

	/// <summary>
	/// Only records the request in Sent; no Facebook request dialog is shown, so no recipients are
	/// picked and it cannot be cancelled.
	/// </summary>
	public IEnumerator ShowDialogRequestCr(List<string> to, AppRequestFilter filter, AppRequestActionType actionType, string objectId, string title, string message, string data, Action<object> callback)
	{
		yield return null;
		if (!IsSessionValid)
		{
			callback("Not logged in");
			yield break;
		}
		Sent.Add("request " + filter + " " + actionType + " " + title + " " + message + " " + data);
		callback(null);
	}
}
