/// <summary>
/// Contract for items that expose a string TokenID.
/// </summary>
public interface ITokenizable
{
	string TokenID { get; }
}
