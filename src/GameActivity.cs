/// <summary>
/// Activity types a run reports progress to. Each plain type keeps the best single run; each Best
/// type adds every run up (the names are the game's own).
/// </summary>
public static class GameActivity
{
	public const int GrindTricky = ActivityConstants.Mocha_Point_Type;
	public const int ScoreStack = ActivityConstants.Total_Point_Type;
	public const int StrikeStreak = ActivityConstants.Streak_Point_Type;
	public const int GrindTrickyBest = ActivityConstants.Mocha_Point_Add_Up_Type;
	public const int ScoreStackBest = ActivityConstants.Total_Point_Add_Up_Type;
	public const int StrikeStreakBest = ActivityConstants.Streak_Point_Add_Up_Type;
}
