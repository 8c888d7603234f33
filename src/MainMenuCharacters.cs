/*
 * Drives the character-selection tab of the main menu. It reads the selected CharacterDefinition
 * from the GameStateMainMenu state, fills the name, ability, price and purchase widgets, and
 * raises CharacterUpdated so listeners such as the characters tab can follow. Initialize must run
 * first, because every other method reads game and mainMenu. Initialize also subscribes
 * UpdateCharacter to the menu's CharactersUpdated event and HandleOutfitChanged to the outfits
 * panel. Next and previous clicks move the selection and redraw, and buy clicks start a purchase
 * guarded by isBuying. Outfit changes run a fiber that applies, saves and animates the new outfit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Fibers;

public class MainMenuCharacters : MonoBehaviour
{
	/// <summary>
	/// Raised at the end of every UpdateCharacter call, with the definition that was just drawn.
	/// </summary>
	public event Action<CharacterDefinition> CharacterUpdated = null;

	public UILabel nameLabel = null;
	public GameObject playButton = null;
	public GameObject buyButton = null;
	
	public GameObject descriptionButton = null;
	
	public GameObject coinsPivot = null;
	public UILabel coinsPrice = null;
	public GameObject bucksPivot = null;
	public UILabel bucksPrice = null;

	public GameObject iapPivot = null;
	public UILabel iapPrice = null;

	public UILabel specialAblilityLabel;
	
	public GameObject salesPivot = null;
	public UILabel salesPrice = null;
	public UILabel salesOldPrice = null;
	public GameObject salesCoinSprite = null;
	public GameObject salesBuckSprite = null;
	
	public GameObject tokensPivot = null;
	public UILabel tokensAmount = null;
	public UISprite tokensIcon = null;
	
	public GameObject activityCharacterButton = null;
	public UILabel activityCharacteTitle = null;
	public UILabel activityCharactePrice = null;
	public GameObject activityCharacteDecription = null;
	
	public GameObject limitFlag;
	
	private GameStateMainMenu mainMenu = null;
	private Game game = null;
	
	public MainMenuOutfits outfits = null;
	
	/// <summary>
	/// Set while a purchase is in flight and cleared only inside the purchase callbacks, so further
	/// buy clicks are ignored until a callback runs.
	/// </summary>
	private bool isBuying = false;
	/// <summary>
	/// Keeps TokenButtonClicked from pushing a second TokenInfoView until the close delegate of the
	/// first one resets it.
	/// </summary>
	private bool tokenInfoShown = false;

	/// <summary>
	/// Besides storing references, this wires the event subscriptions the rest of the class depends
	/// on; the GameEventManager subscription is left to OnEnable.
	/// </summary>
	public void Initialize(Game game)
	{
		this.game = game;
		mainMenu = game.GetGameState<GameStateMainMenu>(Game.State.MainMenu);
		mainMenu.CharactersUpdated += UpdateCharacter;

		outfits.Initialize(game);
		outfits.OutfitChanged += HandleOutfitChanged;
	}
	
	/// <summary>
	/// Does nothing until Initialize has set game, so an enable that happens earlier subscribes
	/// nothing.
	/// </summary>
	private void OnEnable()
	{
		if (game == null)
			return;
		
		game.Director.GameEventManager.OnEvent += HandleOnEvent;
	}

	/// <summary>
	/// Mirrors OnEnable, so the handler is removed under the same condition that it is added.
	/// </summary>
	private void OnDisable()  
	{
		if (game == null)
			return;
		
		game.Director.GameEventManager.OnEvent -= HandleOnEvent;
	}
	
	/// <summary>
	/// Redraws only on LevelUpCharacter events; amount and isAbsolute play no part.
	/// </summary>
	private void HandleOnEvent (GameEventManager manager, GameEventType gameEvent, int amount, bool isAbsolute)
	{
		// If the event is not for us, don't do anything.
		if (gameEvent != GameEventType.LevelUpCharacter)
			return;


		UpdateCharacter();
	}

	public void Refresh()
	{
		UpdateCharacter();
	}

	/// <summary>
	/// Refreshes the play button, then runs the characters push view on the fiber pool.
	/// </summary>
	private void TabShown()
	{
		UpdatePlayButton();
		
		//
		// Show the characters coach overlay -- if enabled.
		//
		int exitCode = -1;
		FiberCtrl.Pool.Run( game.Director.ShowGamePushView( GamePushView.PushWindow.openCharacters, (int i_exitCode) => { exitCode = i_exitCode; } ), false );
	}
	
	/// <summary>
	/// Hides the buy and description buttons; UpdateCharacter turns them back on where its path
	/// needs them.
	/// </summary>
	private void TabHidden()
	{
		buyButton.SetActive(false);
		descriptionButton.SetActive(false);
	}

	private void NextClicked(UIEvent e)
	{
		// NextClicked passes false to Move and PrevClicked passes true; the redraw follows the
		// move so the labels show the new selection.
		mainMenu.Move(false);
		UpdateCharacter();

		game.Director.Sounds.characterMenuRun.Play();
	}
	
	private void PrevClicked(UIEvent e)
	{
		mainMenu.Move(true);
		UpdateCharacter();

		game.Director.Sounds.characterMenuRun.Play();
	}

	/// <summary>
	/// True for the Barry and Rocky skin types, false for every other type.
	/// </summary>
	public bool isMiaCharacter()
	{
		return mainMenu.SelectedCharacter.SkinModel.characterType == CharacterType.Barry
			|| mainMenu.SelectedCharacter.SkinModel.characterType == CharacterType.Rocky;
	}

	/// <summary>
	/// Resets the sale pivot, description button and limit flag first, so nothing from the previous
	/// character stays visible. It then picks one display path: owned characters hide the purchase
	/// widgets, and Rocky gets an activity button instead of the buy button. Every other unowned
	/// character is priced by the first match, in this order, of IAP product info, bucks price,
	/// coin price and token definition.
	/// </summary>
	public void UpdateCharacter()
	{
		nameLabel.text = mainMenu.SelectedCharacter.NameCN.ToUpper();
		specialAblilityLabel.text = Language.Get(mainMenu.SelectedCharacter.Ability.ToString().ToUpper()).ToUpper();
		
		salesPivot.SetActive(false);
		descriptionButton.SetActive(false);
		limitFlag.SetActive(false);

		// A null entity means the user does not own the selected character.
		Character character = game.Director.UserSettings.Characters.GetEntityFromDefinition(mainMenu.SelectedCharacter);
		if (character != null)
		{
			buyButton.SetActive(false);
			activityCharacterButton.SetActive(false);
			activityCharacteDecription.SetActive(false);
		}
		else
		{
			if (mainMenu.SelectedCharacter.SkinModel.characterType == CharacterType.Rocky)
			{
				buyButton.SetActive(false);
				tokensPivot.SetActive (false);

				activityCharacteTitle.text = "抽奖";
				activityCharacterButton.SetActive(true);
				activityCharacteDecription.SetActive(true);

				activityCharacteDecription.GetComponent<UILabel>().text = Language.Get("BUY_FROM_LUCK_DRAW");
			}
			else
			{
				buyButton.SetActive(true);
				tokensPivot.SetActive (false);

				activityCharacterButton.SetActive(false);
				activityCharacteDecription.SetActive(false);

				CharacterDefinition characterDefinition = mainMenu.SelectedCharacter;
				// An IAP product found here takes precedence over any bucks or coin price on the
				// definition.
				InAppProductTactileInfo info = game.Director.ConfigurationManager.Config.FindInAppProductInfoFromPartialId(characterDefinition.PartialIAPIdentifier);
				if (info != null)
				{
					bucksPivot.SetActive(false);
					coinsPivot.SetActive(false);
					iapPivot.SetActive(true);

					// Every IAP-priced character except the premium pack shows the limit flag.
					if (characterDefinition.PartialIAPIdentifier != "premium_pack") {
						limitFlag.SetActive (true);
					}

					// Prefers the store's localized price and falls back to the configured
					// FormattedPrice when the store has no product for the full identifier.
					InAppProduct iap = game.Director.InAppPurchaseManager.GetProductForIdentifier(info.FullIdentifier);
					if (iap != null)
						iapPrice.text = iap.FormattedPrice;
					else
						iapPrice.text = info.FormattedPrice;

					// Barry also shows a bundle description taken from the matching shop item, and
					// its buy button is moved down by 0.15. Other IAP characters put the button
					// back at y 0, so the offset does not carry over after leaving Barry.
					if (mainMenu.SelectedCharacter.SkinModel.characterType == CharacterType.Barry)
					{
						activityCharacteDecription.SetActive(true);
						
						ShopItem item = game.Director.ConfigurationManager.Config.FindShopItemWithIAPIdentifier(iap != null ? iap.TactileInfo.PartialIdentifier : info.PartialIdentifier);

						activityCharacteDecription.GetComponent<UILabel>().text = "超值大礼包:\n( " + item.GetShopItemDescription()+ " )";

						buyButton.transform.localPosition = new Vector3(0f, -0.15f, 0.3f);
					}
					else
					{
						buyButton.transform.localPosition = new Vector3(0f, 0f, 0.3f);
						activityCharacteDecription.SetActive(false);
					}
				}
				else if (characterDefinition.Price.BucksPrice > 0)
				{
					// Reached only without IAP info. A positive bucks price wins over any coin
					// price; for example, bucks 0 and coins 500 falls through to the coin branch.
					bucksPivot.SetActive(true);
					coinsPivot.SetActive(false);
					iapPivot.SetActive(false);
					bucksPrice.text = Language.FormatNumber(characterDefinition.Price.BucksPrice);

					// When the character is on sale, the sale pivot repeats the current price,
					// shows the normal price as the old one, and uses the bucks icon.
					if (characterDefinition.Price.IsOnSale)
					{
						salesPrice.text = bucksPrice.text;
						salesOldPrice.text = Language.FormatNumber(characterDefinition.Price.NormalBucksPrice);
						salesCoinSprite.SetActive(false);
						salesBuckSprite.SetActive(true);
						salesPivot.SetActive(true);
					}
				}
				else if (characterDefinition.Price.CoinPrice > 0)
				{
					coinsPivot.SetActive(true);
					bucksPivot.SetActive(false);
					iapPivot.SetActive(false);
					coinsPrice.text = characterDefinition.Price.CoinPrice.FormatNumber(true);

					if (characterDefinition.Price.IsOnSale)
					{
						salesPrice.text = coinsPrice.text;
						salesOldPrice.text = characterDefinition.Price.NormalCoinPrice.FormatNumber(true);
						salesCoinSprite.SetActive(true);
						salesBuckSprite.SetActive(false);
						salesPivot.SetActive(true);
					}
				}
				else
				{
					// Reached without IAP info when both prices are 0 or below, so the character
					// is unlocked by tokens. The label shows collected over required, so level 3
					// with an Amount of 10 reads "3/10". Without a token definition nothing more
					// is set.
					TokenDefinition tokenDefinition = game.Director.UserSettings.Tokens.GetTokenDefinition(characterDefinition.TokenID);
					if(tokenDefinition != null)
					{
						buyButton.SetActive(false);
						tokensPivot.SetActive(true);
						tokensIcon.spriteName = tokenDefinition.Icon;
						tokensIcon.MakePixelPerfect();
						tokensAmount.text = string.Format("{0}/{1}", game.Director.UserSettings.Tokens.GetTokenLevel(characterDefinition.TokenID), tokenDefinition.Amount);
					}
				}
			}
		}
		
		// Listeners run after all widgets are set; then the menu music switches to the selected
		// character's name, and the play button follows ownership.
		if (CharacterUpdated != null)
			CharacterUpdated(mainMenu.SelectedCharacter);

		game.MusicPlayer.StartMenu(game.Music, mainMenu.SelectedCharacter.Name);

		UpdatePlayButton();
	}

	/// <summary>
	/// The play button is visible only when the user owns the selected character.
	/// </summary>
	private void UpdatePlayButton()
	{
		Character character = game.Director.UserSettings.Characters.GetEntityFromDefinition(mainMenu.SelectedCharacter);
		
		playButton.SetActive(!(character == null));
	}

	/// <summary>
	/// Rocky is not bought through the character database but through the SuperBox shop item. Its
	/// callback asks the MainMenuView's characters tab to redraw.
	/// </summary>
	private void BuyClicked(UIEvent e)
	{
		if (isBuying)
			return;
		
		isBuying = true;
		if (mainMenu.SelectedCharacter.SkinModel.characterType == CharacterType.Rocky)
        {
            ShopItem item = game.Director.ConfigurationManager.Config.FindShopItem(ShopItemType.SuperBox, -1);
            FiberCtrl.Pool.Run(item.Purchase(game, (bool success) =>
			{
				isBuying = false;
				
				MainMenuView menuView = game.GameMenu.GetView<MainMenuView>();
				if (menuView != null)
					menuView.charactersTab.updateCurrentSelectCharInfo();
			}), false);
            return;
        }

		game.Director.characterDatabase.BuyCharacter(game, mainMenu.SelectedCharacter, (bool succed) =>
		{
			isBuying = false;
				
			if (succed)
			{
				// Runs only on success, and it is followed by the analytics log of the purchased
				// character's name.
				mainMenu.ActiveCharacter.Buy();
				
				//
		    	// Tell analytics that we have bought a character.
		    	//
				game.Director.Analytics.LogCharacterPurchased(mainMenu.SelectedCharacter.Name);
			}

		});
	}

	private void TokenButtonClicked(UIEvent e)
	{
		if (tokenInfoShown)
			return;
		
		tokenInfoShown = true;
		game.GameMenu.OverlayViews.PushView<TokenInfoView>().Show(delegate
		{
			tokenInfoShown = false;
		});
	}

	/// <summary>
	/// Input is disabled for the whole animation, and the delegate registered through Fiber.OnExit
	/// re-enables it when the fiber exits. The outfit ID is stored, applied and saved before the
	/// particle effect plays, and ActiveCharacter.OutfitChanged follows 0.3 seconds later.
	/// </summary>
	private IEnumerator AnimateChangingOfOutfit(Character character, CharacterDefinition.Outfit selectedOutfit)
	{
		UICamera.DisableInput();
		yield return new Fiber.OnExit(delegate
		{
			UICamera.EnableInput();
		});

		mainMenu.ActiveCharacter.StartIdleAnim();

		character.CurrentOutfitID = selectedOutfit.ID;
		character.ApplyOutfit();
		game.SaveUserSettings();

		mainMenu.ActiveCharacter.changeOutfitParticleEffect.Play();

		yield return FiberHelper.Wait(0.3f);

		mainMenu.ActiveCharacter.OutfitChanged();
	}

	/// <summary>
	/// Toggles the Outfits tab. When another tab is selected, the outfits panel is filled for the
	/// selected character, StoreTab is called on the outfits tab, and Outfits is shown; otherwise
	/// the Outfits tab is closed.
	/// </summary>
	private void OutfitsButtonClicked(UIEvent e)
	{
		MainMenuView menuView = game.GameMenu.GetView<MainMenuView>();
		if (menuView.tabs.SelectedTabName != "Outfits")
		{
			Character character = game.Director.UserSettings.Characters.GetEntityFromDefinition(mainMenu.SelectedCharacter);
			outfits.UpdateUI(character, mainMenu.SelectedCharacter);
			
			menuView.tabs.GetTab<MainMenuOutfits>().StoreTab();
			menuView.tabs.ShowTab("Outfits");
		}
		else
		{
			menuView.tabs.GetTab<MainMenuOutfits>().CloseTab();
		}
	}

	/// <summary>
	/// Starts AnimateChangingOfOutfit on the fiber pool for the character and outfit reported by
	/// the outfits panel.
	/// </summary>
	private void HandleOutfitChanged (Character character, CharacterDefinition.Outfit selectedOutfit)
	{
		FiberCtrl.Pool.Run( AnimateChangingOfOutfit(character, selectedOutfit), false );
	}
}
