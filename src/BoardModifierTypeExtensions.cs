/// <summary>
/// Maps each board modifier type to its localized label through NGUILocalization, returning an
/// empty string for any value outside the three known types.
/// </summary>
public static class BoardModifierTypeExtensions
{
	public static string LocalizedName(this BoardDatabase.BoardModifierType type)
	{
		switch (type)
		{
		case BoardDatabase.BoardModifierType.Score:
			return NGUILocalization.Get("MODIFIER_SCORE");
		case BoardDatabase.BoardModifierType.Coin:
			return NGUILocalization.Get("MODIFIER_COIN");
		case BoardDatabase.BoardModifierType.CoinStreak:
			return NGUILocalization.Get("COINSTREAK");
		default:
			return string.Empty;
		}
	}
}
