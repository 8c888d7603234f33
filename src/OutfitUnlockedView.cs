/*
 * Celebrates a newly unlocked outfit by borrowing the character definition's skin model. Show
 * saves the model's parent and layer, moves it under characterPivot on this view's layer, and
 * plays the level-up animations with confetti. CloseClicked puts the model back and switches it to
 * the main-menu idle. Show must run before CloseClicked, since the close restores from the saved
 * state.
 */
using UnityEngine;
using Fibers;

public class OutfitUnlockedView : View, IGameView
{
	public UILabel levelUpTitle;

	public ParticleSystem confetti;
	public Transform characterPivot;

	private GamePlayerSkin skin;
	private Game game;
	private AnimationDatabase.AnimationEntry idle, yeah;

	private Transform oldTransform;
	private int skinLayer;
	private bool finished;

	public void Initialize(GameMenu gameMenu)
	{
		this.game = gameMenu.Game;
	}

	public void Show(Character character, CharacterDefinition.Outfit outfit)
	{
		finished = false;
		
		levelUpTitle.text = outfit.Name;
		game.Director.Sounds.levelUp.Play();
		confetti.Stop();
		// Stopping, rewinding and simulating a tiny step restarts the confetti from its beginning
		// instead of continuing an earlier burst.
		confetti.time = 0;
		confetti.Simulate(0.001f);
		confetti.Play();
		
		skin = character.Definition.SkinModel;
		// The original layer and parent are saved before reparenting so CloseClicked can return
		// the model where it was.
		skinLayer = skin.gameObject.layer;
		oldTransform = skin.transform.parent;
		
		// get character model
		skin = character.Definition.SkinModel;
		skin.transform.parent = characterPivot;
		skin.transform.localScale = Vector3.one;
		skin.transform.localPosition = Vector3.zero;
		skin.transform.localRotation = Quaternion.identity;
		skin.gameObject.SetActive(true);
		NGUITools.SetLayer(skin.gameObject, this.gameObject.layer);
		
		// play animations
		idle = skin.animationPlayer.GetAnimation("LevelUpIdle");
		yeah = skin.animationPlayer.GetAnimation("LevelUpClaim");
		skin.animationPlayer.Play(yeah, false);
		skin.animationPlayer.Play(idle, true);
		
	}

	public bool Finished
	{
		get { return this.finished; }
	}

	void CloseClicked(UIEvent e)
	{
		// This guard makes repeated clicks harmless; after the first click skin is null.
		if (finished)
			return;
		
		finished = true;
		confetti.Stop();
		
		skin.transform.parent = oldTransform;
		skin.transform.localScale = Vector3.one;
		skin.transform.localRotation = Quaternion.identity;
		skin.transform.localPosition = Vector3.zero;
		NGUITools.SetLayer(skin.gameObject, skinLayer);
		skin.animationPlayer.Play(skin.animationPlayer.GetAnimation("MainMenuIdle"), false);
		
		oldTransform = null;
		skin = null;
	}
}
