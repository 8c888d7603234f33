/// <summary>
/// Six review manager results, NONE at zero through NOT_ASKING at five.
/// </summary>
public enum ReviewManagerResult
{
	NONE,
	ASK_LATER,
	NEVER,
	SEND_FEEDBACK,
	FIVE_STAR,
	NOT_ASKING
}
