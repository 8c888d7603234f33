/// <summary>
/// Award states shown on the activity tab, with the values GameActivityManager stores.
/// </summary>
public enum AwardStatus
{
	CanReceive = ActivityConstants.Finish_Activity,
	NonReceive = ActivityConstants.Has_Receive_Award
}
