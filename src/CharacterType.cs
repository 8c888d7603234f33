/// <summary>
/// Eleven playable character types, numbered from zero in declared order.
/// </summary>
public enum CharacterType
{
	Matt,
	Mia,
	Barry,
	Christy,
	Pepe,
	Kuro,
	Ernie,
	Theo,
	Lara,
	Rocky,
	Feng
}
