/// <summary>
/// Data for one event. count is a long, and visibility is a plain flag.
/// </summary>
public class GPGEvent
{
	/// <summary>Encoded using google.gms.games.IMAGE_URL.</summary>
	public string imageUrl;

	/// <summary>Encoded using google.gms.games.EVENT_COUNT.</summary>
	public long count;

	/// <summary>Encoded using google.gms.games.EVENT_NAME.</summary>
	public string name;
	
	/// <summary>Encoded using google.gms.games.EVENT_DESCRIPTION.</summary>
	public string eventDescription;
	
	/// <summary>Encoded using google.gms.games.EVENT_VISIBILITY.</summary>
	public bool visible;
	
	/// <summary>Encoded using google.gms.games.EVENT_ID.</summary>
	public string eventId;
}
