/// <summary>
/// Holds the VIP flag and the time of the last VIP gift as a string, serialized under "enableVip"
/// and "lastGetVipGiftTime". addScore is a constant of 0.3.
/// </summary>
public class VipManager
{
	public const float addScore = 0.3f;
	private bool enableVip;
	private string lastGetVipGiftTime;
	[JsonSerializable("enableVip")]
	public bool EnableVip
	{
		get{ return enableVip;}
		set{ enableVip = value;}
	}
	
	[JsonSerializable("lastGetVipGiftTime")]
	public string LastGetVipGiftTime
	{
		get{ return lastGetVipGiftTime;}
		set{ lastGetVipGiftTime = value;}
	}
}
