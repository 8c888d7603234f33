/*
 * Game view contract: initialized with a GameMenu, reporting when Finished.
 */
using UnityEngine;

public interface IGameView
{
	void Initialize(GameMenu gameMenu);

	bool Finished { get; }
}
