/// <summary>
/// Activity kinds whose result the activity tab shows differently; numbered after the tab types of
/// ActivityConstants.
/// </summary>
public enum ActivityType
{
	ActivityTypeDraw = 9,
	ActivityTypeShare = 10
}
