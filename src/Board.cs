/// <summary>
/// Owned board with a saved upgrade level that its definition turns into a modifier value.
/// </summary>
public class Board : Entity<Board, BoardDefinition>
{
	[JsonSerializable("level")] 
	public int Level { get; set; }
	
	public float GetModifierValue(Game game)
	{
		return Definition.GetModifierValue(game, Level);
	}
}
