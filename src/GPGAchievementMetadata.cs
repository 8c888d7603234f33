/// <summary>
/// Data for one achievement. completedSteps and numberOfSteps are step counts, progress is a
/// percentage from 0 to 100 rather than a fraction, and lastUpdatedTimestamp is a double.
/// </summary>
public class GPGAchievementMetadata
{
	// Encoded using google.gms.games.COMPLETED_UNLOCKED_FORMATTED
	public string formattedCompletedSteps;
	
	// Encoded using google.gms.games.ACHIEVEMENT_ID
	public string achievementId;
	
	// Encoded using google.gms.games.ACHIEVEMENT_DESCRIPTION
	public string achievementDescription;
	
	// Encoded using google.gms.games.ACHIEVEMENT_TOTAL_STEPS
	public int numberOfSteps;
	
	// Encoded using google.gms.games.ACHIEVEMENT_TYPE
	public int type;
	
	// Encoded using google.gms.games.LAST_UPDATED_TIMESTAMP
	public double lastUpdatedTimestamp;
	
	// Encoded using google.gms.games.ACHIEVEMENT_UNLOCKED_FORMATTED
	public string formattedNumberOfSteps;
	
	// Encoded using google.gms.games.ACHIEVEMENT_STATE
	public int state;
	
	// Encoded using google.gms.games.ACHIEVEMENT_X_PERCENT - Between 0 and 100
	public double progress;
	
	// Encoded using google.gms.games.ACHIEVEMENT_REVEALED_IMAGE_URI
	public string revealedIconUrl;
	
	// Encoded using google.gms.games.ACHIEVEMENT_UNLOCKED_IMAGE_URI
	public string unlockedIconUrl;
	
	// Encoded using google.gms.games.NAME
	public string name;
	
	// Encoded using google.gms.games.ACHIEVEMENT_CURRENT_STEPS
	public int completedSteps;
}
