/// <summary>
/// Five power-up types, with Magnet at zero through Shield at four.
/// </summary>
public enum PowerupType
{
	Magnet,
	Cloud,
	Score2x,
	Rocket,
	Shield
}
