/*
 * Defines the catalogue of shop offer kinds and the ShopItem record, whose fields are filled from
 * JSON through JsonSerializable attributes and which works out its own price, label and purchase
 * effects. Pricing is layered: an item may be free, sold through an in-app product, sold for coins
 * or sold for diamonds, and GetFormattedPrice and TryPurchase both check these options in that
 * order. Purchase pauses the game, runs TryPurchase as a coroutine and restores the pause state
 * when the fiber exits. On success PurchaseSucceded applies the item's effect to the user
 * settings, saves, records LastShopItemPurchased and raises ShopItemTypePurchased, except where a
 * case returns early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Fibers;

public enum ShopItemType
{
	[LanguageKey("STORE_OFFER_GEARBOX")]
	Gearbox,
	[LanguageKey("STORE_OFFER_BUY_COINS")]
	BuyCoins,
	[LanguageKey("STORE_OFFER_BUY_BUCKS_TITLE")]
	BuyDiamonds,
	[LanguageKey("STORE_OFFER_FINAL_BLAST")]
	FinalBlast,
	[LanguageKey("STORE_OFFER_HEADSTART")]
	Headstart,
	[LanguageKey("STORE_OFFER_SHIELD")]
	Shield,
	[LanguageKey("STORE_OFFER_POWERUP_LEVELUP")]
	PowerupLevelup,
	[LanguageKey("STORE_OFFER_SUPER_BOX")]
	SuperBox,
	[LanguageKey("STORE_OFFER_LIKE_ON_FACEBOOK")]
	FacebookLike,
	[LanguageKey("STORE_OFFER_FOLLOW_ON_TWITTER")]
	TwitterFollow,
	[LanguageKey("STORE_OFFER_WATCH_AD")]
	WatchAd,
	[LanguageKey("STORE_OFFER_FACEBOOK_LOGIN")]
	FacebookLogin,
	[LanguageKey("STORE_OFFER_LINK")]
	Link,
	[LanguageKey("STORE_OFFER_REMOVE_ADS")]
	RemoveAds,
	[LanguageKey("STORE_OFFER_COLLECTION")]
	Collection,
    [LanguageKey("STORE_OFFER_DOUBLE_GOLD")]
    DoubleGold,
    [LanguageKey("STORE_OFFER_CHARACTER_BARRY")]
    Character,
    [LanguageKey("STORE_OFFER_LEVEL_GIFT")]
    LimitedRole,
    [LanguageKey("STORE_OFFER_SKATEBOARD_1")]
    LimitSkateboard,
    [LanguageKey("STORE_OFFER_SHIELD_ONCE")]
    ShieldOnce,
    [LanguageKey("STORE_OFFER_THE_DEER")]
    TheDeer,
	[LanguageKey("STORE_OFFER_SKATEBOARD")]
	Skateboard,
	/// <summary>
	/// The entries from here to the end carry no LanguageKey attribute.
	/// </summary>
	LabelSplitter,
	Lives,
	Mission,
	Divider,
	DiamondBoard,
}

public class ShopItem
{
	/// <summary>
	/// Unity Color takes components from 0 to 1, so each 0–255 channel value is divided by 255.
	/// </summary>
	public static Color SaleBackgroundColor = new Color(251f / 255f, 235f / 255f, 174f / 255f);

	/// <summary>
	/// Backing value for DiamondPrice; for PowerupLevelup items the getter may overwrite it with a
	/// default.
	/// </summary>
	private int _diamondPrice;

    /// <summary>
    /// Set at the end of PurchaseSucceded, or inside the WatchAd reward callback, so listeners of
    /// ShopItemTypePurchased can read the full item.
    /// </summary>
    public static ShopItem LastShopItemPurchased;

	public static event Action<ShopItemType> ShopItemTypePurchased;

	[JsonSerializable("Type")]
	public ShopItemType Type { get; set; }

	[JsonSerializable("Icon")]
	public string Icon { get; set; }

	[JsonSerializable("Title")]
	public string Title { get; set; }

	[JsonSerializable("Subtitle")]
	public string Subtitle { get; set; }

	[JsonSerializable("Description")]
	public string Description { get; set; }

	[JsonSerializable("Amount")]
	public int Amount { get; set; }

	[JsonSerializable("CoinPrice")]
	public int CoinPrice { get; set; }

	[JsonSerializable("CoinPricesPerLevel", JsonOption.Container, typeof(int))]
	public List<int> CoinPricesPerLevel { get; set; }

	/// <summary>
	/// Stored as a raw int under the JSON key "powerup"; PowerupType exposes it as the enum by
	/// casting both ways.
	/// </summary>
	[JsonSerializable("powerup")]
	private int powerupType { get; set; }

	public PowerupType PowerupType
	{
		get { return (PowerupType)powerupType; }
		set { powerupType = (int)value; }
	}

	[JsonSerializable("DiamondPrice")]
	public int DiamondPrice 
	{
		// Only PowerupLevelup items get a computed price; every other type returns the stored
		// value unchanged.
		get 
		{
			if (Type == ShopItemType.PowerupLevelup)
			{
				PowerupSettingsManager settings = GameDirector.StaticUserSettings.Powerups;
				// A powerup that cannot be upgraded any further costs no diamonds.
				if(settings.CanUpgradePowerup(PowerupType))
				{
					// Only an upgrade blocked by a gate is paid in diamonds; an ungated upgrade
					// returns 0 so GetActualCoinPrice's per-level coin price applies instead.
					if( settings.IsPowerupUpgradeLockedByGate(PowerupType) )
					{
						// A gated upgrade with no configured diamond price, or a negative one,
						// falls back to 5 and keeps that value in the backing field.
						if(_diamondPrice <= 0)
						{
							_diamondPrice = 5;
						}
					}
					else
					{
						return 0;
					}
				}
				else
				{
					return 0;
				}
			}
			
			return _diamondPrice;
		}
		set
		{
			_diamondPrice = value;
		}
	}

	/// <summary>
	/// Read from the JSON key "probability".
	/// </summary>
	[JsonSerializable("probability")]
	public float ProperbilityWeight { get; set; }

	/// <summary>
	/// Child items bundled by a Collection offer; PurchaseSucceded grants each child in turn.
	/// </summary>
	[JsonSerializable("collection", JsonOption.Container, typeof(ShopItem))]
	public List<ShopItem> Collection { get; set; }

	[JsonSerializable("data")]
	public string Data { get; set; }

	public ShopItem()
	{
		// Starts as an empty list so Collection loops never see null unless JSON assigns null.
		Collection = new List<ShopItem>();
	}

	public string GetShopItemDescription()
	{
		string colDesc = string.Empty;
		// Example: children of 100 and 2 with localized descriptions A and B give "100 A, 2 B";
		// the separator is left off after the last child.
		if (Type == ShopItemType.Collection && Collection != null)
		{
			for (int i = 0; i < Collection.Count; i++)
			{
				colDesc += string.Format("{0} {1}{2}", Collection[i].Amount, Language.Get(Collection[i].Description), i < Collection.Count - 1 ? ", " : string.Empty);
			}
		}
		else
		{
			// A null Description gives an empty string rather than a lookup.
			colDesc = Description != null ? Language.Get(Description) : string.Empty;
		}

		return colDesc;
	}

	/// <summary>
	/// Returns the coin cost, or 0 when the item must be paid another way; a null game skips the
	/// level-up logic and returns CoinPrice.
	/// </summary>
	public int GetActualCoinPrice(Game game)
	{
		if (game != null)
		{
			if (Type == ShopItemType.PowerupLevelup)
			{
				// Fully upgraded or gate-locked powerups have no coin price, which makes
				// DiamondPrice the one that applies.
				if (!game.Director.UserSettings.Powerups.CanUpgradePowerup(PowerupType) || game.Director.UserSettings.Powerups.IsPowerupUpgradeLockedByGate(PowerupType))
				{
					return 0;
				}
				
				int currentLevel = game.Director.UserSettings.Powerups.GetPowerupLevel(PowerupType);
				// The list is indexed by current level and clamps to its last entry: with prices
				// [100, 200, 400], level 1 costs 200 and level 5 costs 400. An empty list would
				// throw here.
				return currentLevel < CoinPricesPerLevel.Count ? CoinPricesPerLevel[currentLevel] : CoinPricesPerLevel[CoinPricesPerLevel.Count - 1];
			}
		}

		return CoinPrice;
	}

	/// <summary>
	/// TryPurchase grants a free item without charging, and GetFormattedPrice shows it as FREE.
	/// </summary>
	public bool IsFree(Game game)
	{
		// Without a game no free Gearbox count can be read, so nothing counts as free.
		if (game == null)
		{
			return false;
		}

		if (Type == ShopItemType.SuperBox)
		{
			return false;
		}

		if (Type == ShopItemType.Gearbox)
		{
			// Gearboxes are free only while the user still holds free-box credits.
			return game.Director.UserSettings.FreeGearBoxeS.NumGearBoxFree > 0;
		}
		else if (Type == ShopItemType.FacebookLike || Type == ShopItemType.TwitterFollow)
		{
			// FacebookLike, TwitterFollow, WatchAd and Link cost nothing; their reward is granted
			// in PurchaseSucceded.
			return true;
		}
		else if (Type == ShopItemType.WatchAd)
		{
			return true;
		}
		else if (Type == ShopItemType.Link)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Both arguments may be null; without a manager no in-app product is looked up, and without a
	/// game only CoinPrice or DiamondPrice is shown.
	/// </summary>
	public string GetFormattedPrice(InAppPurchaseManager manager = null, Game game = null)
	{
		InAppProduct product = null;
		if (manager != null)
		{
			product = GetInAppProduct(manager);
		}

		if (IsFree(game))
		{
			// Game is non-null here because IsFree returns false for a null game; the label is
			// followed by the number of free boxes left.
			if (Type == ShopItemType.Gearbox)
			{
				return Language.Get("FREE") + " x " + game.Director.UserSettings.FreeGearBoxeS.NumGearBoxFree.ToString();
			}
			return Language.Get("FREE");
		}
		else
		{
			int actualPrice = GetActualCoinPrice(game);

			// Priority: in-app product's store price, then a positive coin price, then the diamond
			// price, which may format as 0 when no price is set.
			return product == null ? (actualPrice > 0 ? actualPrice.FormatNumber(true) : Language.FormatNumber(DiamondPrice)) : product.FormattedPrice;
		}
	}

	/// <summary>
	/// The getter is private; callers read it through PartialIAPIdentifier or FullIAPIdentifier,
	/// which both return it unchanged.
	/// </summary>
	[JsonSerializable("IAPIdentifier")]
	public string IAPIdentifier { private get; set; }

	public string PartialIAPIdentifier
	{
		get
		{
			return IAPIdentifier;
		}
	}

	public string FullIAPIdentifier
	{
		get
		{
			return IAPIdentifier;
		}
	}

	/// <summary>
	/// A null manager yields null, which TryPurchase and GetFormattedPrice read as "no in-app
	/// product".
	/// </summary>
	public InAppProduct GetInAppProduct(InAppPurchaseManager manager)
	{
		return manager != null ? manager.GetProductForIdentifier(FullIAPIdentifier) : null;
	}

	public IEnumerator Purchase(Game game)
	{
		return Purchase(game, null);
	}

	public IEnumerator Purchase(Game game, Action<bool> callback)
	{
		// The pause state is captured before pausing so the OnExit handler can restore it, even
		// when the fiber ends before reaching the callback.
		bool wasGamePaused = game.Paused;
		yield return new Fiber.OnExit(delegate
		{
			game.Paused = wasGamePaused;
		});
		game.Paused = true;
		bool success = false;
		// Runs the purchase inside this fiber; success reports the result after TryPurchase
		// completes.
		yield return TryPurchase(game, delegate(bool obj)
		{
			success = obj;
		});
		if (callback != null)
		{
			callback(success);
		}
	}

	/// <summary>
	/// The callback is invoked unconditionally at the end, so it must not be null; Purchase always
	/// passes one.
	/// </summary>
	private IEnumerator TryPurchase(Game game, Action<bool> callback)
	{
		bool success = false;
		ShopItemType type = Type;
		// FacebookLogin skips pricing and payment entirely and goes straight to its success
		// effect.
		if (type != ShopItemType.FacebookLogin)
		{
			if (IsFree(game))
			{
				success = true;
				if (type == ShopItemType.Gearbox)
				{
					FreeGearBox free = game.Director.UserSettings.FreeGearBoxeS;
					// Spends one free-box credit; FirstGetTime records the day of the first free
					// box only while it is still 0.
					free.NumGearBoxFree--;
					if (free.FirstGetTime == 0)
						free.FirstGetTime = DateHelper.GetDayID();
				}
				PurchaseSucceded(game);
			}
			else
			{
				// Both prices are read up front, so a gated PowerupLevelup gets its coin price of
				// 0 and falls through to diamonds.
				int hardPrice = DiamondPrice;
				int softPrice= GetActualCoinPrice(game);
				InAppProduct product = GetInAppProduct(game.Director.InAppPurchaseManager);
				// An in-app product wins over coin and diamond prices; success is true only for
				// InAppPurchaseStatus.Succeeded.
				if (product != null)
				{
					yield return IAPHelper.BuyAppPurchase(game.Director, product, delegate(InAppPurchaseStatus obj)
					{
						success = obj == InAppPurchaseStatus.Succeeded;
					});
					if (success)
					{
						PurchaseSucceded(game);
					}
				}
				else if (softPrice > 0)
				{
                    // The soft-currency callback passes null on success and a non-null object
                    // otherwise.
                    yield return IAPHelper.DoSoftCurrencyPurchase(game.Director, softPrice, delegate(object obj)
					{
						success = obj == null;
					});
					if (success)
					{
						PurchaseSucceded(game);
					}
				}
				else if (hardPrice > 0)
				{
					// If no product exists and both prices are 0, no branch runs and the callback
					// reports false.
					yield return IAPHelper.DoHardCurrencyPurchase(game.Director, hardPrice, delegate(object obj)
					{
						success = obj == null;
					});
					if (success)
					{
						PurchaseSucceded(game);
					}
				}
			}
		}
		else
		{
			success = true;
			PurchaseSucceded(game);
		}
		callback(success);
	}

	/// <summary>
	/// Applies the item's effect; most cases save user settings themselves, and every case that
	/// reaches the end records the item and raises ShopItemTypePurchased.
	/// </summary>
	public void PurchaseSucceded(Game game)
	{
        switch (Type)
        {
            case ShopItemType.BuyCoins:
                game.Director.UserSettings.Currency.Coins += Amount;
                game.SaveUserSettings();
                break;
            case ShopItemType.BuyDiamonds:
                game.Director.UserSettings.Currency.Diamonds += Amount;
                game.SaveUserSettings();
                break;
            case ShopItemType.FinalBlast:
            case ShopItemType.Headstart:
            case ShopItemType.Shield:
                game.Director.UserSettings.Boosts.AddAmountFromShopItemType(Type, Amount);
                game.SaveUserSettings();

                break;
            case ShopItemType.Gearbox:
            case ShopItemType.SuperBox:
                {
                    // The box-opening coroutine is stepped once at once, so the first GearBoxView
                    // is pushed before this method returns.
                    new Fiber(OpenBoxes(game, Type), Fibers.FiberBucket.Update).Step();
                    break;
                }
            case ShopItemType.Skateboard:
                {
                    // Only Skateboard items without an in-app identifier grant a random board
                    // here.
                    if (string.IsNullOrEmpty(PartialIAPIdentifier))
                    {
                        game.Director.UserSettings.Boards.GiveRandomBoard(game.Director.boardDatabase);
                        game.SaveUserSettings();
                    }

                    break;
                }
            case ShopItemType.FacebookLogin:
                game.GameMenu.GetView<MainMenuView>().FacebookLoginClicked(default(UIEvent));
                break;
            case ShopItemType.FacebookLike:
                Configuration config = game.Director.ConfigurationManager.Config;
                GameDirector.OpenURL(config.FacebookLikeNormalUrl, config.FacebookLikeAppUrl);
                // CoinPrice acts as the reward here; IsFree makes this item cost nothing.
                game.Director.UserSettings.Currency.Coins += CoinPrice;
                game.Director.UserSettings.LikedOnFacebook = true;
                game.Director.UserSettings.Save();

                game.Director.GameEventManager.FireEvent(GameEventType.LikeOnFacebook);
                break;
            case ShopItemType.TwitterFollow:
                Configuration twitterConfig = game.Director.ConfigurationManager.Config;
                GameDirector.OpenURL(twitterConfig.TwitterFollowNormalUrl, twitterConfig.TwitterFollowAppUrl);
                game.Director.UserSettings.Currency.Coins += CoinPrice;
                game.Director.UserSettings.FollowedOnTwitter = true;
                game.Director.UserSettings.Save();

                game.Director.GameEventManager.FireEvent(GameEventType.FollowOnTwitter);
                break;
            case ShopItemType.PowerupLevelup:
                {
                    // The level before the upgrade plus one is logged as the new level.
                    int beforeLevel = game.Director.UserSettings.Powerups.GetPowerupLevel(PowerupType);
                    game.Director.UserSettings.Powerups.UpgradePowerup(PowerupType);
                    game.Director.Analytics.LogPowerupUpgrade(PowerupType.ToString(), beforeLevel + 1);
                    game.SaveUserSettings();
                    game.Director.GameEventManager.FireEvent(GameEventType.LevelUpPowerup);

                    // Fires UnlockEveryPowerup once no powerup is still locked, and
                    // MaxOutAnyPowerup while any powerup is at maximum.
                    if (!game.Director.UserSettings.Powerups.IsAnyPowerupsLocked())
                    {
                        game.Director.GameEventManager.FireEvent(GameEventType.UnlockEveryPowerup);   
                    }
                    if (game.Director.UserSettings.Powerups.IsAnyPowerupsMaxedOut())
                    {
                        game.Director.GameEventManager.FireEvent(GameEventType.MaxOutAnyPowerup);
                    }
                    FiberCtrl.Pool.Run(AdProviderKiip.ShowPowerLevelUpView(game, this), false);
                }
                break;
            case ShopItemType.WatchAd:
                // The reward waits for the video; the callback grants coins if CoinPrice is
                // positive, otherwise diamonds, and raises the purchase event itself on success.
                FiberCtrl.Pool.Run(ShowDailyVideo(game, delegate (bool succes)
                    {
                        if (succes)
                        {
                            game.Director.UserSettings.DailyVideoLastSeenDay = DateHelper.GetDayID();
                            if (CoinPrice > 0)
                            {
                                game.Director.UserSettings.Currency.Coins += CoinPrice;
                            }
                            else if (DiamondPrice > 0)
                            {
                                game.Director.UserSettings.Currency.Diamonds += DiamondPrice;
                            }

                            game.SaveUserSettings();
                            LastShopItemPurchased = this;
                            if (ShopItemTypePurchased != null)
                            {
                                ShopItemTypePurchased(this.Type);
                            }
                        }
                    }), false);
                // Returns early so the shared event at the end is not raised before the video
                // finishes.
                return;
            // Data holds the URL; this case returns early and raises no purchase event.
            case ShopItemType.Link:
                GameDirector.OpenURL(Data, string.Empty);
                return;
            case ShopItemType.RemoveAds:
                {
                    game.Director.UserSettings.PayingUser = true;
                    game.SaveUserSettings();
                    break;
                }
            // Each child runs its own PurchaseSucceded and raises its own event before the parent
            // raises one for the Collection.
            case ShopItemType.Collection:
                    for (int i = 0; i < Collection.Count; i++)
                    {
                        ShopItem item = Collection[i];
                        item.PurchaseSucceded(game);
                    }
                    break;
        case ShopItemType.DoubleGold:
            {
                game.Director.UserSettings.purchaseRecords.addShopItem(ShopItemType.DoubleGold, Amount);

                game.SaveUserSettings();
                game.GameMenu.Notification.ShowView<NotificationView>().ShowNotification("提示",
                                                               "获得永久双倍金币状态",
                                                                 NotificationView.MessageType.DailyEvent,
                                                                 2.0f,
                                                                 "gui_modifier_icons_x201");
            }
            break;
        case ShopItemType.Character:
            {
                GameStateMainMenu stateMainMenu = game.GetGameState<GameStateMainMenu>(Game.State.MainMenu);

                CharacterDefinition cDefinition = null;
                Character ch = null;
                // Only when the main menu's selected character has that name is the new character
                // also made current; otherwise definition "1" is created without switching.
                if (stateMainMenu.SelectedCharacter.Name.ToLower() == "barry")
                {
                    cDefinition = stateMainMenu.SelectedCharacter;
                    ch = game.Director.UserSettings.Characters.Create(cDefinition);
                    game.Director.UserSettings.Characters.Current = ch;
                }
                else
                {
                    cDefinition = game.Director.characterDatabase.Get("1");
                    ch = game.Director.UserSettings.Characters.Create(cDefinition);
                }

                game.SaveUserSettings();
                FiberCtrl.Pool.Run(AdProviderKiip.ShowCharacterBoughtView(game, ch), false);
            }
            break;
        // Grants nothing here; only the shared event at the end runs.
        case ShopItemType.LimitedRole:
            break;
        case ShopItemType.LimitSkateboard:
            {
                Board board = game.Director.UserSettings.Boards.Create(game.Director.boardDatabase.Get("11"));
                game.SaveUserSettings();
                FiberCtrl.Pool.Run(AdProviderKiip.ShowBoardBoughtView(game, board), false);
            }
            break;
        case ShopItemType.ShieldOnce:
            game.Director.UserSettings.purchaseRecords.addShopItem(ShopItemType.ShieldOnce, Amount);
            game.SaveUserSettings();
            game.GameMenu.Notification.ShowView<NotificationView>().ShowNotification(string.Format("+{0}", Language.FormatNumber(Amount)),
                                                          string.Empty,
                                                          NotificationView.MessageType.Coins,
                                                          2.0f,
                                                          "gui_modifier_icons_shield");
            break;
        case ShopItemType.TheDeer:
            CharacterDefinition deerDefinition = game.Director.characterDatabase.GetDefinitionFromName("rocky");
            Character deer = game.Director.UserSettings.Characters.Create(deerDefinition);
            game.SaveUserSettings();

            GameStateMainMenu deerMenuState = game.GetGameState<GameStateMainMenu>(Game.State.MainMenu);

            // The created character becomes current only when it is the one selected in the main
            // menu; the characters tab is refreshed either way when the view exists.
            if (deerMenuState.SelectedCharacter.Name.ToLower() == "rocky")
            {
                game.Director.UserSettings.Characters.Current = deer;
            }

            MainMenuView mainMenuView = game.GameMenu.GetView<MainMenuView>();
            if (mainMenuView != null)
            {
                mainMenuView.charactersTab.updateCurrentSelectCharInfo();
            }

            FiberCtrl.Pool.Run(AdProviderKiip.ShowCharacterBoughtView(game, deer), false);

            break;
        }


        LastShopItemPurchased = this;
        if (ShopItemTypePurchased != null)
        {
            ShopItemTypePurchased(this.Type);
        }
	}

	/// <summary>
	/// Subtitle is a format string whose {0} receives the user's current balance or boost count;
	/// other types return it untouched.
	/// </summary>
	public string GetFormattedSubtitle(Game game)
	{
		switch (Type)
		{
		case ShopItemType.BuyCoins:
			return string.Format(Subtitle, game.Director.UserSettings.Currency.Coins);
		case ShopItemType.BuyDiamonds:
			return string.Format(Subtitle, game.Director.UserSettings.Currency.Diamonds);
		case ShopItemType.FinalBlast:
		case ShopItemType.Headstart:
		case ShopItemType.Shield:
			return string.Format(Subtitle, game.Director.UserSettings.Boosts.GetAmountFromShopItem(Type));
		default:
			return Subtitle;
		}
	}

	/// <summary>
	/// Returns the localized singular or plural currency or boost name; types without a name give
	/// an empty string.
	/// </summary>
	public string GetBoxName(bool plural)
	{
		switch (Type)
		{
		case ShopItemType.BuyCoins:
			return NGUILocalization.Get(plural ? "COINS" : "COIN");
		case ShopItemType.BuyDiamonds:
			return NGUILocalization.Get(plural ? "BUCK_PLURAL" : "BUCK");
		case ShopItemType.Headstart:
			return NGUILocalization.Get(plural ? "HEADSTART_PLURAL" : "HEAD_START");
		case ShopItemType.Shield:
			return NGUILocalization.Get(plural ? "FORCE_FIELD_PLURAL" : "FORCE_FIELD");
		case ShopItemType.FinalBlast:
			return NGUILocalization.Get(plural ? "FINAL_BLAST_PLURAL" : "FINAL_BLAST");
		default:
			return string.Empty;
		}
	}

	public override string ToString()
	{
		return Title;
	}

	/// <summary>
	/// The Type parameter hides the property of the same name; boxes open one after another, Amount
	/// times.
	/// </summary>
	private IEnumerator OpenBoxes(Game game, ShopItemType Type)
	{
		
		for (int i = 0; i < Amount; i++)
		{		
		    if (Type == ShopItemType.SuperBox)
				game.Director.GameEventManager.FireEvent(GameEventType.BuySuperBox);

		    GearBoxView gearBoxView = game.GameMenu.OverlayViews.PushView<GearBoxView>();
            gearBoxView.Show(Type == ShopItemType.SuperBox ? GearBoxView.BoxType.SuperGearBox : GearBoxView.BoxType.GearBox, null);

			// Waits frame by frame until the user finishes with this box before pushing the next
			// view.
			while (!gearBoxView.Finished)
			{
				yield return null;
			}
		}
	}

	private IEnumerator ShowDailyVideo(Game game, Action<bool> callback)
	{
		bool wasSuccess = false;
		yield return game.Director.AdProviderManager.ShowFreeCoinsVideo(delegate(int amount)
		{
			// Any positive reward amount counts as success; the amount itself is not used.
			wasSuccess = amount > 0;
		});
		if (callback != null)
		{
			callback(wasSuccess);
		}
	}

	/// <summary>
	/// Compares type, raw powerup id and IAP identifier only; other must not be null.
	/// </summary>
	public bool ConsideredEqual(ShopItem other)
	{
		return Type == other.Type && powerupType == other.powerupType && PartialIAPIdentifier == other.PartialIAPIdentifier;
	}
}
