/// <summary>
/// Owned boost instance with a saved amount and an activation flag.
/// </summary>
public class Boost : Entity<Boost, BoostDefinition>
{
	[JsonSerializable("amount")] 
	public int Amount { get; set; }

	public bool IsActivated { get; set; }
}
