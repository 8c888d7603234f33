/// <summary>
/// An enemy contract with a single Explode method.
/// </summary>
public interface IEnemy
{
	void Explode();
}
