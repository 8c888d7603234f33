/// <summary>
/// Award kinds shown on the activity tab: coins (4) and bucks (5), as GameActivityManager grants them.
/// </summary>
public enum AwardType
{
	AwardTypePropCast = ActivityConstants.Award_Type_Gold,
	AwardTypeBucks = ActivityConstants.Award_Type_Key
}
