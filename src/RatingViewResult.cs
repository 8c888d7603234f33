/// <summary>
/// Four rating view outcomes, FIVE_STARS at zero through FOUR_OR_LESS_DONT_ASK at three.
/// </summary>
public enum RatingViewResult
{
	FIVE_STARS,
	FOUR_OR_LESS,
	EXIT,
	FOUR_OR_LESS_DONT_ASK
}
