/*
 * Start screen view that switches the game to Playing on its start button or any key press;
 * Finished always reports false.
 */
using UnityEngine;

public class StartTutorialView : View, IGameView {
    Game game;
    
    void StartClicked(UIEvent e)
    {
        game.CurrentState = Game.State.Playing;
    }

	public void Initialize(GameMenu gameMenu)
	{
        this.game = gameMenu.Game;
	}

    void Update()
    {
        if (Input.anyKeyDown)
            StartClicked(default(UIEvent));
    }
	
    public bool Finished {
		get { return false; }
	}
}
