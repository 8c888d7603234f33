/// <summary>
/// Ad providers: AmazonAds is zero, and Unknown is pinned at 999.
/// </summary>
public enum AdProvider 
{
	AmazonAds,
	Unknown = 999
}
