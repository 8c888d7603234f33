// Stand-in for the Kiip rewards SDK: records each moment saved; the reward pop-up is dismissed at once, as a device user would.
using System.Collections.Generic;

public static class Kiip
{
	public static readonly List<string> SavedMoments = new List<string>();

	public static void SaveMoment(string momentId)
	{
		SavedMoments.Add(momentId);
	}
}
