/// <summary>
/// Data for one leaderboard. The score order is held as a double.
/// </summary>
public class GPGLeaderboardMetadata
{
	// Encoded using google.gms.games.DISPLAY_NAME
	public string title;
	
	// Encoded using google.gms.games.SCORE_ORDER
	public double order;
	
	// Encoded using google.gms.games.LEADERBOARD_ID
	public string leaderboardId;
	
	// Encoded using google.gms.games.IMAGE_URI
	public string iconUrl;
}
