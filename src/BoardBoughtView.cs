/*
 * Shows the unlock screen for a newly bought board. Show fills the title, plays the sound and
 * confetti, and places a fresh copy of the board's prefab under the skateboard or scooter pivot.
 * CloseClicked marks the view finished and destroys that copy.
 */
using UnityEngine;

public class BoardBoughtView : View, IGameView
{
	
	
	public UILabel upgradeTitle;

	public ParticleSystem confetti;
	public Transform boardPivot;
	public Transform scooterPivot;

	Game game;
	GameObject boardObject;

	bool finished;

	#region IGameView implementation
	
	public void Initialize(GameMenu gameMenu)
	{
		game = gameMenu.Game;
	}
	
	public void Show(Board board)
	{
		this.finished = false;
		upgradeTitle.text = string.Format(NGUILocalization.Get("ITEM_UNLOCKED"),board.Definition.NameCN);

		game.Director.Sounds.levelUp.Play();
		
		confetti.Stop();
		confetti.time = 0f;
		// Rewinding and simulating a tiny step restarts the burst from its first frame, even if it
		// was still playing.
		confetti.Simulate(0.001f);
		confetti.Play();

		boardObject = (GameObject)Instantiate(board.Definition.prefab);
		boardObject.transform.parent = board.Definition.boardClass == BoardDefinition.BoardClass.Skateboard ? boardPivot : scooterPivot;
		boardObject.transform.localScale = Vector3.one;
		boardObject.transform.localPosition = Vector3.zero;
		boardObject.transform.localRotation = Quaternion.identity;

		// Moves the copy onto this view's layer so that it renders together with the view.
		NGUITools.SetLayer(boardObject.gameObject, this.gameObject.layer);
		boardObject.gameObject.SetActive(true);

		ControllerInputManager.Instance.RefreshGroups();
	}
	
	public bool Finished
	{
		get
		{
			return finished;
		}
	}
	
	#endregion
	
	void CloseClicked(UIEvent e)
	{
		if (finished)
			return;
		
		finished = true;
		confetti.Stop();
		
		// CLEANUP

		Destroy(boardObject);
	}
}
