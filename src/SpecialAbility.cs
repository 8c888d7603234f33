/// <summary>
/// Special abilities with None at zero; values follow declared order, so BoostShield is 22 and
/// inserting a member shifts later ones.
/// </summary>
public enum SpecialAbility
{
	None,
	FreeHeadStart,
	CoinModifier5,
	CoinModifier10,
	ScoreModifier5,
	ScoreModifier10,
	StreakBonusDoubler,
	FreeShield,
	TripleJump,
	HoverJump,
	FriendX10,
	GrindBonusExtra,
	SuperSkateMagnet,
	RegenerateShield,
	CoinBall,
	RainbowAbility,
	Rebound,
	FrequentFlyer,
	BoostMagnet,
	BoostCloud,
	BoostScore2x,
	BoostRocket,
	BoostShield,
}
