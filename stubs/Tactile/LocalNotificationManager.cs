// Stand-in for the maker's local notifications: scheduled notifications are recorded by id (a later one with the same id replaces it); the on/off switch is kept in PlayerPrefs across restarts.
using System.Collections.Generic;

public static class LocalNotificationManager
{
	public class Notification
	{
		public double WhenEpochSeconds;
		public string AlertBody;
		public string AlertAction;
		public int BadgeCount;
	}

	public static readonly Dictionary<string, Notification> Scheduled = new Dictionary<string, Notification>();

	private const string EnabledKey = "LocalNotificationsEnabled";

	/// <summary>
	/// Turning notifications off cancels the ones scheduled and drops new ones.
	/// </summary>
	public static bool Enabled
	{
		get { return UnityEngine.PlayerPrefs.GetInt(EnabledKey, 1) == 1; }
		set
		{
			UnityEngine.PlayerPrefs.SetInt(EnabledKey, value ? 1 : 0);
			if (!value)
			{
				Scheduled.Clear();
			}
		}
	}

	public static void Schedule(string id, Notification notification)
	{
		if (Enabled)
		{
			Scheduled[id] = notification;
		}
	}
}
