/*
 * Asset holding levels, searched by exact ID; the first match is returned, or null when none
 * matches.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelDatabase : ScriptableObject
{
	public List<Level> levels;

	public Level GetLevelFromID(string id)
	{
		foreach (Level level in levels)
		{
			if (level.ID == id)
			{
				return level;
			}
		}
		return null;
	}
}
