/*
 * Shows the current character's level, score bonus and ability next to the next level's, and lets
 * the player buy one level with hard currency. A level-up click first checks the rank cap and then
 * runs the purchase in a fiber. On success the character's medals are set to the amount the next
 * rank needs, the other menus that show rank are refreshed, the rank-up is logged, and Show runs
 * again once the rank-up reward view's enumerator finishes. Show fills the labels and rebuilds a
 * 3D preview of the character under characterPivot. The exit flag backs Finished and is cleared by
 * OnEnter.
 */
using UnityEngine;
using System.Collections;
using P31;

public class LevelUpDescripView : View, IGameView
{
	public UILabel name;
	public UILabel currentLevel;
	public UILabel nextLevel;
	public UILabel currentSpecialAbility;
	public UILabel nextSpecialAbility;
	public UILabel preAdded1;
	public UILabel nextAdded1;
	public UILabel levelUpPrice;
	public UISprite levelUpPriceType;

	/// <summary>
	/// Holds the preview instance created by SetCharacter; it is destroyed and replaced each time
	/// Show runs.
	/// </summary>
	public UnityEngine.GameObject characterPivot;
	public UnityEngine.GameObject characterSkin;

	private GameMenu gameMenu;
	private bool exit;

	private AnimationPlayer animPlayer;
	private MaterialCollection materialCollection;
	private Transform rootTransform;

	public void Initialize(GameMenu gameMenu)
	{
		this.gameMenu = gameMenu;
	}

	public bool Finished
	{
		get { return exit; }
	}

	protected override void OnEnter()
	{
		exit = false;
	}

	protected override void OnExit()
	{
		exit = true;
	}

	private void CloseButtonClicked(UIEvent e)
	{
		// Finished turns true here as well as in OnExit, so closing through the button also ends
		// the view.
		exit = true;
		this.gameObject.SetActive(false);
	}
	
	
	private IEnumerator CharacterLevelUp()
	{
		// Only the callback writes success. A null argument means the purchase went through; any
		// other object counts as failure and nothing changes. The amount 8 is the same literal
		// Show writes into levelUpPrice.
		bool success = false;
		yield return IAPHelper.DoHardCurrencyPurchase(gameMenu.Game.Director, 8, delegate(object obj) {
			success = obj == null;
		});
		if(success){
			LevelUpSuccess();
		}
	}
	
	private void LevelUpButtonClicked(UIEvent e)
	{
		var curCharacter = gameMenu.Game.Director.UserSettings.Characters.Current;
		var result = curCharacter.GetRank(gameMenu.Game.Director.rankDatabase);
		// At the rank cap no purchase starts, and the message fills result.nextRank into the
		// localized format.
		if (result.wasMaxedOut)
		{
			gameMenu.Game.GameMenu.OverlayViews.PushView<MessageBoxView>().ShowMessage(string.Format(Language.Get("CHARACTER_RANK_LOCKED"), result.nextRank), Language.Get("OK_BTN"));
			return;
		}
		
		FiberCtrl.Pool.Run(CharacterLevelUp());
	}

	private void LevelUpSuccess()
	{
		var result = gameMenu.Game.Director.UserSettings.Characters.Current.GetRank(gameMenu.Game.Director.rankDatabase);
		// The rank is read before the change, so nextRank is the target. Setting medals to the
		// total that rank requires moves the character up exactly one rank at once.
		gameMenu.Game.Director.UserSettings.Characters.Current.Medals = gameMenu.Game.Director.rankDatabase.GetMedalsToReachRank(result.nextRank);
		
		// Each menu that shows rank is refreshed only when it exists and is enabled.
		MainMenuView menu = gameMenu.Game.GameMenu.GetView<MainMenuView>();
		if(menu != null && menu.enabled){
			menu.charactersTab.updateCurrentSelectCharInfo();
		}
		
		GameOverView goMenu = gameMenu.Game.GameMenu.GetView<GameOverView>();
		if(goMenu != null && goMenu.enabled){
			goMenu.updateCurrentCharRankInfo();
		}
		
		PauseMenuView pMenu = gameMenu.Game.GameMenu.GetView<PauseMenuView>();
		if(pMenu != null && pMenu.enabled){
			pMenu.updateCurrentCharRankInfo();
		}
		
		FiberCtrl.Pool.Run(ShowCharacterRankUpView(result.nextRank));
	}

	private IEnumerator ShowCharacterRankUpView(int nextRank)
	{
		var game = gameMenu.Game;
		// This check runs after the medals change, so buying the last rank fires the maxed-out
		// event.
		if (game.Director.UserSettings.Characters.IsAnyCharacterMaxedOut(game.Director.rankDatabase))
		{
			game.Director.GameEventManager.FireEvent(GameEventType.MaxOutAnyCharacter);
		}
		game.Director.Analytics.LogCharacterRankUp(game.Director.UserSettings.Characters.Current.Definition.Name, nextRank);

		// Show waits for the rank-up view's enumerator, so the labels are rebuilt with the new
		// rank.
		yield return AdProviderKiip.ShowCharacterRankUpView(game, game.Director.UserSettings.Characters.Current);
		Show();
	}

	public void Show()
	{
		Character character = gameMenu.Game.Director.UserSettings.Characters.Current;
		var result = character.GetRank(gameMenu.Game.Director.rankDatabase);

		GameStateMainMenu mainMenuState = gameMenu.Game.GetGameState<GameStateMainMenu>(Game.State.MainMenu);
		CharacterDefinition characterDefinition = mainMenuState.SelectedCharacter;
		string Ability = Language.Get(characterDefinition.Ability.ToString().ToUpper()).ToUpper();
		// The rank is zero-based, so level is rank + 1, and the next level is capped at 75. For
		// example, rank 4 gives levels 5 and 6, while level 75 shows 75 for both.
		int curLevel = result.rank + 1;
		int nextLevelValue = curLevel>=75 ? 75 : (curLevel+1);
		
		if (name != null)
		{
			name.text = characterDefinition.NameCN.ToUpper();
		}

		if (currentLevel != null)
		{
			currentLevel.text = string.Format("{0}:{1}", Language.Get("LEVELUP_DESCRIPVIEW_PRE_LEVEL"), curLevel);
		}

		if (nextLevel != null)
		{
			nextLevel.text = string.Format("{0}:{1}", Language.Get("LEVELUP_DESCRIPVIEW_NEXT_LEVEL"), nextLevelValue);
		}

		if (currentSpecialAbility != null)
		{
			currentSpecialAbility.text = Ability;
		}

		if( nextSpecialAbility != null )
		{
			nextSpecialAbility.text = Ability;
		}

		if (preAdded1 != null)
		{
				// The score bonus is ten percent per level, floored: level 5 gives 5 × 0.1 × 100 =
				// 50, shown as "+50%".
				preAdded1.text = string.Format("{0}: +{1}%", Language.Get("LEVELUP_DESCRIPVIEW_SCORE"), Mathf.FloorToInt( curLevel * 0.1f * 100));
		}

		if (nextAdded1 != null)
		{
			nextAdded1.text = string.Format("{0}: +{1}%", Language.Get("LEVELUP_DESCRIPVIEW_SCORE"), Mathf.FloorToInt( nextLevelValue * 0.1f * 100));
		}
		
		if(levelUpPrice != null){
			levelUpPrice.text = "8";
		}

		SetCharacter(characterDefinition, character);
	}

	/// <summary>
	/// Places a fresh copy of the definition's outfit prefab at the pivot with identity local
	/// transform and starts its LevelUpIdle animation once at normal speed. It then moves the copy
	/// onto this view's layer and puts the current outfit's preview texture on every material in
	/// its MaterialCollection.
	/// </summary>
	private void SetCharacter(CharacterDefinition character, Character currentChar){
		if (characterSkin != null)
		{
			Destroy(characterSkin);
			characterSkin = null;
		}
		
		characterSkin = (GameObject)Instantiate(character.OutfitSkin);
		characterSkin.transform.parent = characterPivot.transform;
		characterSkin.transform.localScale = Vector3.one;
		characterSkin.transform.localPosition = Vector3.zero;
		characterSkin.transform.localRotation = Quaternion.identity;
		
		animPlayer = characterSkin.GetComponent<AnimationPlayer>();
		animPlayer.InitializeFromAlreadyLoadedDatabase(characterSkin.GetComponent<AnimationAligner>().gamePivot.parent.animation);
		animPlayer.Play(animPlayer.GetAnimation("LevelUpIdle"), false);
		animPlayer.TimeScale = 1f;
		
		materialCollection = characterSkin.GetComponent<MaterialCollection>();
		NGUITools.SetLayer(characterSkin, this.gameObject.layer);
		
		rootTransform = characterSkin.GetComponent<AnimationAligner>().rootPivot;
		
		Texture2D previewTexture = currentChar.CurrentOutfit.GetPreviewTexture();
		for (int i=0;i<materialCollection.Materials.Length;i++)
		{
			materialCollection.Materials[i].mainTexture = previewTexture;
		}
	}
}
