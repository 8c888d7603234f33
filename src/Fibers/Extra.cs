namespace Fibers.Extra
{
	// Named by `using Fibers.Extra;` in the game-element files; they take nothing from it.
}
