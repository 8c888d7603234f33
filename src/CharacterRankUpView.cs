/*
 * Shows the rank-up screen for a character, borrowing its skin model like the unlock screen but
 * also saving its current animation. Show computes the next rank from the current character's rank
 * and fills the bonus and level labels. ClaimClicked returns the model, restores its animation,
 * marks the view finished and replaces this overlay with a rank-up gear box view.
 */
using UnityEngine;

public class CharacterRankUpView : View, IGameView
{

	public UILabel bonusLabel;
	public UILabel levelLabel;
	public UILabel titleLabel;


	public ParticleSystem confetti;
	public Transform characterPivot;
		
	GamePlayerSkin skin;
	Game game;
	
	AnimationDatabase.AnimationEntry idle;
	AnimationDatabase.AnimationEntry yeah;

	AnimationDatabase.AnimationEntry originalAnimation;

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
		titleLabel.text = string.Format(NGUILocalization.Get("RANKED_UP_TITLE"),character.Definition.NameCN);

		var rank = game.Director.UserSettings.Characters.Current.GetRank(game.Director.rankDatabase);

		int newRank = rank.rank + 1;

		// The bonus is ten percent per rank: a current rank of 2 gives newRank 3 and shows 30%.
		bonusLabel.text = string.Format(NGUILocalization.Get("SCORE_BONUS_PCT"),Mathf.FloorToInt(newRank * 0.1f * 100));
		levelLabel.text = newRank.ToString();

		game.Director.Sounds.levelUp.Play();
		
		confetti.Stop();
		confetti.time = 0f;
		confetti.Simulate(0.001f);
		confetti.Play();

		skin = character.Definition.SkinModel;
		skinLayer = skin.gameObject.layer;
		oldTransform = skin.transform.parent;
		
		skin = character.Definition.SkinModel;
		skin.transform.parent  = characterPivot;
		skin.transform.localScale = Vector3.one;
		skin.transform.localPosition = Vector3.zero;
		skin.transform.localRotation = Quaternion.identity;
		
		NGUITools.SetLayer(skin.gameObject, gameObject.layer);
		skin.gameObject.SetActive(true);

		// Saved before the level-up animations start, so that ClaimClicked can resume what the
		// model was playing.
		originalAnimation = skin.animationPlayer.CurrentAnimation;
		
		idle = skin.animationPlayer.GetAnimation("LevelUpIdle");
		yeah = skin.animationPlayer.GetAnimation("LevelUpClaim");
		
		// Character Animation
		skin.animationPlayer.Play(yeah, false, 0f, true);
		skin.animationPlayer.Play(idle, true);


		bool showCards = true;
		int numCards = 2500;

		if(newRank % 5 == 0)
		{
			showCards = false;

			numCards = Mathf.Min(5, newRank / 5);

			
		}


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
	
	void ClaimClicked(UIEvent e)
	{
		skin.transform.parent = oldTransform;
		skin.transform.localScale = Vector3.one;
		skin.transform.localRotation = Quaternion.identity;
		skin.transform.localPosition = Vector3.zero;
		NGUITools.SetLayer(skin.gameObject, skinLayer);
		

		skin.animationPlayer.Play(originalAnimation);
		
		skin = null;

		finished = true;
		confetti.Stop();

		// Popping first makes the gear box replace this view on the overlay stack instead of
		// sitting above it.
		game.GameMenu.OverlayViews.PopView();
		game.GameMenu.OverlayViews.PushView<GearBoxView>().Show(GearBoxView.BoxType.RankUpGearBox, null);
	}
}
