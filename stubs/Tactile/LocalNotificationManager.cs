// Stand-in for the maker's local notifications: scheduled notifications are recorded by id (a later one with the same id replaces it).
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

	private static bool enabled = true;

	/// <summary>
	/// Turning notifications off cancels the ones scheduled and drops new ones.
	/// </summary>
	public static bool Enabled
	{
		get { return enabled; }
		set
		{
			enabled = value;
			if (!value)
			{
				Scheduled.Clear();
			}
		}
	}

	public static void Schedule(string id, Notification notification)
	{
		if (enabled)
		{
			Scheduled[id] = notification;
		}
	}
}
