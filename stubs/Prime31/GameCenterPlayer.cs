// Stand-in for Prime31 GameCenter's GameCenterPlayer: a player built from its dictionary.
using System.Collections.Generic;

public class GameCenterPlayer
{
	public string playerId;
	public string alias;
	public string displayName;
	public bool isFriend;

	public GameCenterPlayer(Dictionary<string, object> dict)
	{
		object value;
		if (dict.TryGetValue("playerId", out value))
		{
			playerId = value as string;
		}
		if (dict.TryGetValue("alias", out value))
		{
			alias = value as string;
		}
		if (dict.TryGetValue("displayName", out value))
		{
			displayName = value as string;
		}
		if (dict.TryGetValue("isFriend", out value) && value is bool)
		{
			isFriend = (bool)value;
		}
	}
}
