/*
 * Shows the unlock screen for a newly bought character by borrowing the character's shared skin
 * model instead of spawning a copy. Show records the model's parent and layer, re-parents it under
 * characterPivot on this view's layer, and plays the claim and idle animations. CloseClicked must
 * then run to put the model back under its old parent and layer and switch it to the main-menu
 * idle.
 */
using UnityEngine;

public class CharacterBoughtView : View, IGameView
{
	
	
	public UILabel levelUpTitle;
	
	public ParticleSystem confetti;
	public Transform characterPivot;

	GamePlayerSkin skin;
	Game game;

	AnimationDatabase.AnimationEntry idle;
	AnimationDatabase.AnimationEntry yeah;
	
	Transform oldTransform;
	int skinLayer;

	bool finished;

	#region IGameView implementation
	
	public void Initialize(GameMenu gameMenu)
	{
		game = gameMenu.Game;
	}
	
	public void Show(Character character)
	{
		this.finished = false;
		levelUpTitle.text = string.Format(NGUILocalization.Get("ITEM_UNLOCKED"),character.Definition.NameCN);

		game.Director.Sounds.levelUp.Play();
		
		confetti.Stop();
		confetti.time = 0f;
		confetti.Simulate(0.001f);
		confetti.Play();

		skin = character.Definition.SkinModel;
		skinLayer = skin.gameObject.layer;
		// Parent and layer are saved before the move, because CloseClicked restores them from
		// these fields.
		oldTransform = skin.transform.parent;
		
		skin = character.Definition.SkinModel;
		skin.transform.parent  = characterPivot;
		skin.transform.localScale = Vector3.one;
		skin.transform.localPosition = Vector3.zero;
		skin.transform.localRotation = Quaternion.identity;
		
		NGUITools.SetLayer(skin.gameObject, gameObject.layer);
		skin.gameObject.SetActive(true);
		
		idle = skin.animationPlayer.GetAnimation("LevelUpIdle");
		yeah = skin.animationPlayer.GetAnimation("LevelUpClaim");
		
		// Character Animation
		skin.animationPlayer.Play(yeah, false);
		skin.animationPlayer.Play(idle, true);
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
		skin.transform.parent = oldTransform;
		skin.transform.localScale = Vector3.one;
		skin.transform.localRotation = Quaternion.identity;
		skin.transform.localPosition = Vector3.zero;
		NGUITools.SetLayer(skin.gameObject, skinLayer);
		
		skin.animationPlayer.Play(skin.animationPlayer.GetAnimation("MainMenuIdle"), false);
		
		// Clearing the reference releases the borrowed model; the finished flag stops a second
		// click from reaching the null.
		skin = null;
	}
}
