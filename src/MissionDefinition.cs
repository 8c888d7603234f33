/*
 * Serializable mission data with localized title and description lookups and a test for the
 * objectives counted as level-up missions.
 */
using UnityEngine;
using System;

[Serializable]
public class MissionDefinition
{	
	public GameEventType Objective;
	public int   Goal;
	public int   Order;	

	public string ID;
	public string Title;
	public string Description;
	
	public int Reward;
	
	public bool acrossSessions;

	public string[] additionalIDs;

	public string FormattedTitle
	{
		get
		{
			// Definitions with additional IDs read ACHIEVEMENT_ keys and others read MISSION_
			// keys; text without {0} is returned unformatted.
			string title = Language.Get(additionalIDs != null && additionalIDs.Length > 0 ? "ACHIEVEMENT_" + this.ID + "_TITLE" : "MISSION_" + this.ID + "_TITLE");
			// DieAt texts get two arguments, Goal and Goal+100, the range Mission accepts as
			// success; other objectives get only Goal.
			if (!title.Contains("{0}"))
				return title;
			else if (this.Objective == GameEventType.DieAt)
				return string.Format(title, Language.FormatNumber(this.Goal), Language.FormatNumber(this.Goal + 100));
			else
				return string.Format(title, Language.FormatNumber(this.Goal));
		}
	}
	
	public string FormattedDescription
	{
		get
		{
			string descr = Language.Get(additionalIDs != null && additionalIDs.Length > 0 ? "ACHIEVEMENT_" + this.ID + "_DESCR" : "MISSION_" + this.ID + "_DESCR");
			if (!descr.Contains("{0}"))
				return descr;
			else if (this.Objective == GameEventType.DieAt)
				return string.Format(descr, Language.FormatNumber(this.Goal), Language.FormatNumber(this.Goal + 100));
			else
				return string.Format(descr, Language.FormatNumber(this.Goal));
		}
	}
	
	public bool IsLevelUpMission
	{
		get
		{
			// Four objectives count as level-up, and MissionManager picks these apart from normal
			// missions.
			return
				this.Objective == GameEventType.LevelUpBoard ||
				this.Objective == GameEventType.LevelUpPowerup ||
				this.Objective == GameEventType.LevelUpCharacter ||
				this.Objective == GameEventType.BuySuperBox;
		}
	}
}
