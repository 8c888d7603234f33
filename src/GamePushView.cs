/*
 * Shows an overlay that offers the player one shop item (a board, a character, a bundle, VIP or a
 * free boost) and runs its purchase. A caller runs Initialize once, then Show with the triggering
 * window, a callback and a free-push flag. For a normal push, Show asks the push settings for an
 * item, after setItemNameDict has dropped what the player already owns. A free push uses a fixed
 * boost for that window instead. Show then fills the matching panel and opens the view, and
 * ePushMode and currentPushItemName carry the choice on to BuyPushedItem, which the buy button
 * reaches. The exit field records the outcome and Finished and ExitCode expose it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using P31.ChallengeSdk;

public class GamePushView : View, IGameView
{
	/// <summary>
	/// Panel enabled only for skateboard and scooter pushes; Show fills its children named
	/// "addition", "titleAbility" and "Name".
	/// </summary>
	public GameObject boardPivot = null;
	
	/// <summary>
	/// Panel for character pushes; Show writes to its children named "Name" and "Message".
	/// </summary>
	public GameObject characterPivot = null;

	/// <summary>
	/// Panel whose "Title", "icon" and "Message" children Show fills for super box, double gold and
	/// shield pushes.
	/// </summary>
	public GameObject packagePivot = null;

	public GameObject vipPivot = null;

	public GameObject premiumPackrPivot = null;

	/// <summary>
	/// Panel for free-boost pushes; Show fills its children "Title", "icon", "Message", "tips" and
	/// "num".
	/// </summary>
	public GameObject freeGoodsPivot = null;

	/// <summary>
	/// Parent for the 3D character model; when it is null, SetCharacter does nothing.
	/// </summary>
	public GameObject characterSkinPivot = null;

	/// <summary>
	/// The character model currently on display; SetCharacter destroys it before creating the next,
	/// so only one exists at a time.
	/// </summary>
	public GameObject characterSkin = null;

	/// <summary>
	/// Parent of the board model; setBoard also moves this transform to suit the board class.
	/// </summary>
	public Transform boardLocation;
	
	/// <summary>
	/// Holds the board model created by setBoard; any object held here is destroyed before the next
	/// one is created.
	/// </summary>
	public GameObject boardPrefab = null;
	
	public UILabel description;
	
	public UILabel price;

	public UILabel itemTip;

	public UILabel charTip;

	/// <summary>
	/// Bucks currency icon beside the price; Show enables at most one of this and priceCoins.
	/// </summary>
	public GameObject priceBucks;

	public GameObject priceCoins;

	public GameObject buy;

	/// <summary>
	/// Alternative buy button; after Show exactly one of buy and buyGet is active.
	/// </summary>
	public GameObject buyGet;

	public UILabel finalPrice;

	/// <summary>
	/// Background behind the price; it is hidden for free-boost pushes.
	/// </summary>
	public GameObject pushItemBG;

	/// <summary>
	/// Name of the item on offer. For normal pushes it is lower-cased to match the database
	/// lookups; free pushes set display names such as "Shield" directly.
	/// </summary>
	private string currentPushItemName = null;

	/// <summary>
	/// Chosen push kind; MAX_PUSHMODE means there is nothing to push.
	/// </summary>
	private PushMode ePushMode;

	/// <summary>
	/// MAX_PUSHMODE is the "nothing chosen" value that Show and isShowPushWindowEnable test for.
	/// </summary>
	public enum PushMode
	{		
		skateboard	= 0,
		scooter		= 1,
		character	= 2,
		superBox	= 3,
		premiumPack	= 4,
		doubleGold	= 5,
		VIP			= 6,
		shopitemShieldOnce = 7,
		FreeGoods	= 8,
		MAX_PUSHMODE= 9,
	};

	/// <summary>
	/// Screen that triggered the push. It is passed to the push settings and picks the boost for
	/// free pushes.
	/// </summary>
	public enum PushWindow
	{
		openAllShop	= 0,
		openCharacters= 1,
		openBoards	= 2,
		openActivity	= 3,
		openDailyEvents	= 4,
		openLeague	= 5,
		openContinueView = 6,
	};

	/// <summary>
	/// Boost type for a free push; LabelSplitter marks that none was chosen.
	/// </summary>
	private ShopItemType	eFreeGoodsType;

	/// <summary>
	/// Boost count shown on the free-goods "num" label; BuyPushedItem grants its own counts, which
	/// equal these.
	/// </summary>
	private int				freeGoodNums	= 0;

	/// <summary>
	/// Candidate names per category, holding only items the player lacks. The keys "skateboard",
	/// "scooters", "characteres" and "package" must be spelled the same here and in the methods
	/// that read them.
	/// </summary>
	private Dictionary <string, List<string> > itemNameDict = null;

	/// <summary>
	/// Completion callback from the last Show that opened the view; the button handlers invoke it.
	/// </summary>
	private Action callback;

	/// <summary>
	/// True while a push is on screen; Show and isShowPushWindowEnable return early while it is
	/// set, and each outcome clears it.
	/// </summary>
	private bool isPushViewOpened;

	/// <summary>
	/// Set by Initialize, or by the first Show if Initialize was never called.
	/// </summary>
	private Game game;

	/// <summary>
	/// Outcome code: -1 while open or before any show, 0 after a buy attempt reported back, 1 after
	/// closing or when nothing was shown.
	/// </summary>
	private int exit = -1;

	public GamePushView()
		:base()
	{
	}
	
	/// <summary>
	/// Stores the game from the menu and hides the view until Show opens it.
	/// </summary>
	public void Initialize(GameMenu gameMenu)
	{
		game = gameMenu.Game;
		
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Builds the character preview: creates the outfit model under the pivot, starts an idle
	/// animation and applies the first outfit's preview texture to every material.
	/// </summary>
	private void SetCharacter(CharacterDefinition character)
	{
		if(characterSkinPivot == null) 
			return;

		// Destroying the previous model keeps repeated shows from stacking models under the pivot.
		if(characterSkin != null) {
			UnityEngine.GameObject.Destroy(characterSkin);
			characterSkin = null;
		}
		
		characterSkin = (GameObject)GameObject.Instantiate(character.OutfitSkin);
		// After parenting, the local transform is reset so the model sits exactly on the pivot at
		// unit scale.
		characterSkin.transform.parent = characterSkinPivot.transform;
		characterSkin.transform.localScale = Vector3.one;
		characterSkin.transform.localPosition = Vector3.zero;
		characterSkin.transform.localRotation = Quaternion.identity;
		
		AnimationAligner aligner = characterSkin.GetComponent<AnimationAligner>();
		AnimationPlayer animationPlayer = characterSkin.GetComponent<AnimationPlayer>();
		
		// The player must be fed the animation database from the aligner's pivot parent before
		// GetAnimation can find "LevelUpIdle".
		animationPlayer.InitializeFromAlreadyLoadedDatabase(aligner.gamePivot.parent.animation);
		animationPlayer.Play(animationPlayer.GetAnimation("LevelUpIdle"), false);
		animationPlayer.TimeScale = 1f;
		
		// Sets the layer recursively so the model shares the view's layer.
		NGUITools.SetLayer (characterSkin, gameObject.layer);
		
		MaterialCollection materials = characterSkin.GetComponent<MaterialCollection>();
		// Reads Outfits[0], so the definition needs at least one outfit.
		Texture2D character_texture = character.Outfits[0].GetPreviewTexture();
		for(int i=0;i<materials.Materials.Length;++i)
			materials.Materials[i].mainTexture = character_texture;
	}

	/// <summary>
	/// Replaces the board model with a new instance of the definition's prefab. The model starts at
	/// a default rotation, then the rotation and the parent's position are adjusted for skateboards
	/// and scooters.
	/// </summary>
	private void setBoard(BoardDefinition board)
	{
		if(boardPrefab != null) {
			UnityEngine.GameObject.Destroy(boardPrefab);
			boardPrefab = null;
		}
		
		boardPrefab = (GameObject)GameObject.Instantiate(board.prefab);
		NGUITools.SetLayer (boardPrefab, gameObject.layer);
		boardPrefab.transform.parent = boardLocation;
		boardPrefab.transform.localPosition = Vector3.zero;
		// Board classes other than Skateboard and Scooter keep this default rotation, and
		// boardLocation keeps its last position.
		boardPrefab.transform.localRotation = Quaternion.Euler(90f, 0.0f, 0.0f);
		boardPrefab.transform.localScale = Vector3.one;
		
		if(board.boardClass == BoardDefinition.BoardClass.Skateboard) {
			boardPrefab.transform.localRotation = Quaternion.Euler(90f, 0.0f, 0.0f);
			boardLocation.localPosition = new Vector3(-0.6f, 0.0f, -2f);
		}
		else if(board.boardClass == BoardDefinition.BoardClass.Scooter) {
			boardPrefab.transform.localRotation = Quaternion.Euler(0.0f, 263.0f, 30.0f);
			boardLocation.localPosition = new Vector3(-0.58f, -0.3f, -2f);
		}
	}

	/// <summary>
	/// Rebuilds itemNameDict from fixed name lists, removing items the player owns. Owned names are
	/// lower-cased before matching, so owning a board defined as "UFO" removes "ufo" from the
	/// skateboard list.
	/// </summary>
	private void setItemNameDict()
	{
		List <string> package	= new List<string>() {"premium_pack", "superbox", "doublegold", "vip", "shieldonce60"};
		List <string> characters= new List<string>() {"kuro", "feng", "christy", "pepe"};
		List <string> scooters	= new List<string>() {"cloud buster", "flamin", "bullet", "checkmate", "boom", "jelly", "horror", "slimey"};
		List <string> skateboard= new List<string>() {"ufo", "oldschool", "ninja", "black sun", "pink zebra",  "balance", "bone crusher", "therapy", "the horror", "ace", "pawnster", "flora", "kickflipper"};
		List <string> removeList= new List<string> ();

		//select exist
		foreach(Board board in game.Director.UserSettings.Boards.Entities)
		{
			// Null entities or definitions are skipped, not matched.
			if(board != null && board.Definition != null)
			{
				string boardName = board.Definition.Name.ToLower();
				if(skateboard.Contains(boardName))
				{
					skateboard.Remove(boardName);
				}

				if(scooters.Contains(boardName))
				{
					scooters.Remove(boardName);
				}
			}
		}

		foreach(Character character in game.Director.UserSettings.Characters.Entities)
		{
			if(character != null && character.Definition != null)
			{
				string characterName = character.Definition.Name.ToLower();
				if (characters.Contains(characterName))
				{
					characters.Remove(characterName);
				}
			}
		}

		// The dictionary is cleared and reused, because the Add calls below would throw on keys
		// that already exist.
		if(itemNameDict == null)
			itemNameDict = new Dictionary<string, List<string>> ();
		else
			itemNameDict.Clear();

		// The premium pack is dropped once the player owns the character definition looked up by
		// this fixed name.
		CharacterDefinition premiumCharDef = game.Director.characterDatabase.GetDefinitionFromName("barry");
		if(null != game.Director.UserSettings.Characters.GetEntityFromDefinition(premiumCharDef))
		{
			package.Remove("premium_pack");
		}

		// Double gold is dropped after at least one DoubleGold purchase record; "superbox" and
		// "shieldonce60" are never removed.
		if(game.Director.UserSettings.purchaseRecords.getShopItemCount(ShopItemType.DoubleGold) > 0)
		{
			package.Remove("doublegold");
		}
		
		if(game.Director.UserSettings.vip.EnableVip)
		{
			package.Remove("vip");
		}

		itemNameDict.Add("skateboard", skateboard);
		itemNameDict.Add("scooters", scooters);
		itemNameDict.Add("characteres", characters);
		itemNameDict.Add("package", package);
	}

	/// <summary>
	/// Asks the push settings for an item, passing the filtered dictionary. Returns an empty string
	/// when there are no settings, which isShowPushWindowEnable treats as "nothing to push".
	/// </summary>
	private string getAppointPushItemName(PushWindow ePushWindow)
	{
		if(game.Director.UserSettings.gamePushSettings == null)
			return string.Empty;
		return game.Director.UserSettings.gamePushSettings.getPushedItemName(ePushWindow, itemNameDict);
	}

	/// <summary>
	/// Maps a lower-cased item name to ePushMode. The five package names match directly; a name
	/// found in a category list then sets that category's mode. A name in neither stays
	/// MAX_PUSHMODE. Example: "kuro" still in the "characteres" list gives character, but once the
	/// player owns it, it is no longer listed and nothing is pushed.
	/// </summary>
	private void setPushModeByItemName(string itemName, string itemtype)
	{
		ePushMode = PushMode.MAX_PUSHMODE;
		if(itemName == "premium_pack")
			ePushMode = PushMode.premiumPack;
		else if(itemName == "superbox")
			ePushMode = PushMode.superBox;
		else if(itemName == "doublegold")
			ePushMode = PushMode.doubleGold;
		else if(itemName == "vip")
			ePushMode = PushMode.VIP;
		else if(itemName == "shieldonce60")
			ePushMode = PushMode.shopitemShieldOnce;

		foreach(KeyValuePair <string, List<string> > items in itemNameDict)
		{
			if(items.Key != null && items.Value.Contains(itemName))
			{
				if(items.Key == "skateboard")
					ePushMode = PushMode.skateboard;
				else if(items.Key == "scooters")
					ePushMode = PushMode.scooter;
				else if(items.Key == "characteres")
					ePushMode = PushMode.character;
			}
		}
	}

	//内购弹窗开启条件检查
	public bool isShowPushWindowEnable(PushWindow ePushWindow)
	{
		// Refusing while a push is open keeps the visible push's name and mode from being
		// overwritten.
		if(isPushViewOpened)
			return false;

		// Clears the previous choice and rebuilds the filter before asking settings, so ownership
		// changes since the last push are respected.
		currentPushItemName = string.Empty;
		ePushMode = PushMode.MAX_PUSHMODE;
		setItemNameDict();
		string itemname = getAppointPushItemName(ePushWindow);
		if(itemname != string.Empty)
		{
			// The settings string is "type:name". Example: "board:UFO" gives currentPushItemName
			// "UFO", looked up as "ufo". A non-empty string without ':' makes the [1] index throw.
			string[] itemnames = itemname.Split(new char[] {':'});
			currentPushItemName = itemnames[1];
			setPushModeByItemName(currentPushItemName.ToLower(), itemnames[0]);
		}


		//是否需要弹出
		if(PushMode.MAX_PUSHMODE == ePushMode
		   || currentPushItemName == null
		   || currentPushItemName == string.Empty)
		{
			// Both values are cleared so Show sees no stale item from an earlier call.
			ePushMode = PushMode.MAX_PUSHMODE;
			currentPushItemName = string.Empty;
			return false;
		}

		// Lower-casing here lets the later database and shop lookups use the same casing as the
		// name lists.
		currentPushItemName = currentPushItemName.ToLower();
		return true;
	}

	//自由推广
	public void Show(PushWindow ePushWindow, Game game, Action callback, bool isFreePush)
	{
		// Does nothing while a push is open; the new callback is not invoked in that case.
		if(isPushViewOpened)
			return;

		// Inside Show the name game refers to this parameter, while the helper methods use the
		// field.
		if(null == this.game)
			this.game = game;
			
		bool isShow = false;
		string sfreeGoodsTexture = string.Empty;
		// Free-goods state is reset on every call so a normal push cannot inherit an earlier
		// boost.
		eFreeGoodsType = ShopItemType.LabelSplitter;
		freeGoodNums   = 0;
		//付费战略性免费推广逻辑
		if(isFreePush)
		{
			// A free push skips the settings lookup and always shows. Each of the three windows
			// sets a fixed boost, icon and count; for other windows the type stays LabelSplitter
			// with a count of 0, yet the push still shows.
			ePushMode = PushMode.FreeGoods;
			if(ePushWindow == PushWindow.openBoards)
			{
				currentPushItemName = "Shield";
				sfreeGoodsTexture   = "gui_shop_icon_shield";
				eFreeGoodsType = ShopItemType.Shield;
				freeGoodNums = 2;
			}
			else if(ePushWindow == PushWindow.openActivity)
			{
				currentPushItemName = "ShieldOnce";
				sfreeGoodsTexture   = "gui_modifier_icons_shield";
				eFreeGoodsType = ShopItemType.ShieldOnce;
				freeGoodNums = 3;
			}
			else if(ePushWindow == PushWindow.openLeague)
			{
				currentPushItemName = "Headstart";
				sfreeGoodsTexture   = "gui_shop_icon_headstart";
				eFreeGoodsType = ShopItemType.Headstart;
				freeGoodNums = 2;
			}

			isShow = true;
		}
		else
		{
			isShow = isShowPushWindowEnable(ePushWindow);
		}

		if(!isShow)
		{
			// When nothing is shown, the callback runs at once with exit 1, as if the player had
			// closed the view. The stored callback field is left unchanged.
			exit = 1;
			if(callback != null) 
				callback();
			isPushViewOpened = false;
			return;
		}

		description.gameObject.SetActive(true);
	
		this.callback = callback;
		
		string priceString = string.Empty;
		// Both tips start hidden, and only the character or board branch turns one back on.
		itemTip.gameObject.SetActive(false);
		charTip.gameObject.SetActive(false);
		if(ePushMode == PushMode.character)
		{
			charTip.gameObject.SetActive(true);
			// Lookup uses the lower-cased name; if it is not found, only the description is set,
			// and labels and price keep their old or empty values.
			CharacterDefinition characterDef = game.Director.characterDatabase.GetDefinitionFromName(currentPushItemName);
			if(characterDef != null)
			{
				characterPivot.transform.Find("Name").gameObject.GetComponent<UILabel>().text = characterDef.NameCN;
				// Character price comes from store product info matched by partial id; when none
				// is found, priceString stays empty and the final label shows only its prefix.
				InAppProductTactileInfo iapInfo = game.Director.ConfigurationManager.Config.FindInAppProductInfoFromPartialId(characterDef.PartialIAPIdentifier);
				if(iapInfo != null)
				{
					priceString = iapInfo.FormattedPrice;
				}

				if(!string.IsNullOrEmpty(characterDef.Ability.ToString()))
				{
					characterPivot.transform.Find("Message").gameObject.GetComponent<UILabel>().text = "技能:"+Language.Get(characterDef.Ability.ToString().ToUpper()).ToUpper();
				}

				// Ability text keys come from the enum name: upper-cased for the title, plus
				// "_description" for the tip.
				charTip.text = Language.Get(characterDef.Ability.ToString()+"_description");

				SetCharacter(characterDef);
				priceBucks.SetActive(false);
				priceCoins.SetActive(false);
			}

			description.text = Language.Get("PUSH_MESSAGE_3");
		}
		else if(ePushMode == PushMode.scooter || ePushMode == PushMode.skateboard)
		{
			if(ePushMode == PushMode.scooter)
				description.text = Language.Get("PUSH_MESSAGE_2");
			else if(ePushMode == PushMode.skateboard)
				description.text = Language.Get("PUSH_MESSAGE_1");

			// The board definition is used without a null check, so the name must exist in the
			// board database.
			BoardDefinition board_def = game.Director.boardDatabase.GetBoardFromName(currentPushItemName);
			itemTip.gameObject.SetActive(true);
			itemTip.text = string.Format("升级+{0}%", Language.FormatNumber((int)board_def.startingValue));
			// Price preference is bucks, then coins, then store product, and the currency icon
			// follows it. Example: BucksPrice 0 and CoinPrice 5000 shows "5000" with the coin
			// icon. BuyPushedItem's non-store board path uses the same order.
			if(board_def.Price.BucksPrice > 0)
			{
				priceString = board_def.Price.BucksPrice.ToString();
				priceBucks.SetActive(true);
				priceCoins.SetActive(false);
			}
			else if(board_def.Price.CoinPrice > 0)
			{
				priceString = board_def.Price.CoinPrice.ToString();
				priceBucks.SetActive(false);
				priceCoins.SetActive(true);
			}
			else if(!string.IsNullOrEmpty(board_def.PartialIAPIdentifier))
			{
				InAppProductTactileInfo iapInfo = game.Director.ConfigurationManager.Config.FindInAppProductInfoFromPartialId(board_def.PartialIAPIdentifier);
				if(iapInfo != null)
				{
					priceString = iapInfo.FormattedPrice;
				}

				priceBucks.SetActive(false);
				priceCoins.SetActive(false);
			}

			// The bonus starts from the modifier total the user settings report for this board. An
			// unowned board also adds its level-0 modifier, so the label previews the gain from
			// buying it. Example: 12.3 is rounded up to 13 and shown as "13%" plus the localized
			// modifier name.
			float modifierValue = game.Director.UserSettings.Boards.GetModifierValueOfType(game, board_def);		
			float extraOfThisBoardType = game.Director.boardDatabase.GetModifierTotalOfType(game, board_def, (int)BoardDatabase.BoardModifierType.Score);
			Board ownedBoard = game.Director.UserSettings.Boards.GetEntityFromDefinition(board_def);
			if(ownedBoard == null)
				modifierValue += board_def.GetModifierValue(game, 0);

			string addition = string.Format("{0}%", Mathf.CeilToInt(modifierValue)) + Language.Get(board_def.boardType.ModifierType.ToString().ToUpper()).ToUpper();
			string ability = Language.Get(board_def.ability.ToString().ToUpper());
			boardPivot.transform.Find("addition").gameObject.GetComponent<UILabel>().text = "奖励:"+addition;
			string titleAbility = string.Empty;
			// The ability line is written only when the localized text is non-empty and differs
			// from the literal compared here; otherwise the label is cleared.
			if(!string.IsNullOrEmpty(ability) && ability != "无")
			{
				titleAbility = "技能:"+ability;
			}
			boardPivot.transform.Find("titleAbility").gameObject.GetComponent<UILabel>().text = titleAbility;
			boardPivot.transform.Find("Name").gameObject.GetComponent<UILabel>().text = board_def.NameCN.ToUpper();
			setBoard(board_def);	
		}
		else if(ePushMode == PushMode.superBox)
		{
			description.text = Language.Get("PUSH_MESSAGE_4");
			packagePivot.transform.Find("Title").gameObject.GetComponent<UILabel>().text = "超级宝箱";
			packagePivot.transform.Find("icon").gameObject.GetComponent<UISprite>().spriteName = "gui-icon-supervaluebox";
			packagePivot.transform.Find("Message").gameObject.GetComponent<UILabel>().text = "小鹿、各种道具更有188888超级金币大奖!";

			// The price is filled only if the configured shop item exists.
			ShopItem superBox = game.Director.ConfigurationManager.Config.FindShopItem(ShopItemType.SuperBox, -1);
			if(superBox != null)
			{
				priceString = superBox.GetFormattedPrice(game.Director.InAppPurchaseManager);
				priceBucks.SetActive(true);
				priceCoins.SetActive(false);
			}
		}
		else if(ePushMode == PushMode.doubleGold)
		{
			description.text = "永久双倍金币,值得拥有!";
			packagePivot.transform.Find("Title").gameObject.GetComponent<UILabel>().text = "双倍金币";
			packagePivot.transform.Find("icon").gameObject.GetComponent<UISprite>().spriteName = "gui_modifier_icons_x202";
			packagePivot.transform.Find("Message").gameObject.GetComponent<UILabel>().text = "游戏中获得金币x2";

			ShopItem doubleGold = game.Director.ConfigurationManager.Config.FindShopItem(ShopItemType.DoubleGold, -1);
			if(doubleGold != null)
			{
				priceString = doubleGold.GetFormattedPrice(game.Director.InAppPurchaseManager);
				priceBucks.SetActive(false);
				priceCoins.SetActive(false);
			}
		}
		else if(ePushMode == PushMode.shopitemShieldOnce)
		{
			description.text = "安全保障得靠安全罩!";
			packagePivot.transform.Find("Title").gameObject.GetComponent<UILabel>().text = "安全罩x60";
			packagePivot.transform.Find("icon").gameObject.GetComponent<UISprite>().spriteName = "gui_modifier_icons_shield60";
			packagePivot.transform.Find("Message").gameObject.GetComponent<UILabel>().text = "安全罩可抵挡一次伤害!";
			
			// The amount of 60 matches the "shieldonce60" name in the package list.
			ShopItem shieldItem = game.Director.ConfigurationManager.Config.FindShopItem(ShopItemType.ShieldOnce, 60);
			if(shieldItem != null)
			{
				priceString = shieldItem.GetFormattedPrice(game.Director.InAppPurchaseManager);
				priceBucks.SetActive(false);
				priceCoins.SetActive(false);
			}
		}
		else if(ePushMode == PushMode.VIP)
		{
			description.text = "成为尊贵VIP吧!";
			// VIP and premium pack hide the description and both currency icons.
			description.gameObject.SetActive(false);
			priceBucks.SetActive(false);
			priceCoins.SetActive(false);
			
			// VIP price is this fixed string, not a lookup.
			priceString = "18元";
		}
		else if(ePushMode == PushMode.premiumPack)
		{
			description.text = Language.Get("PUSH_MESSAGE_5");
			description.gameObject.SetActive(false);
			priceBucks.SetActive(false);
			priceCoins.SetActive(false);
			
			// The premium pack is looked up by an IAP identifier equal to the lower-cased pushed
			// name.
			ShopItem premiumPackItem = game.Director.ConfigurationManager.Config.FindShopItemWithIAPIdentifier(currentPushItemName);
			if(premiumPackItem != null)
			{
				priceString = premiumPackItem.GetFormattedPrice(game.Director.InAppPurchaseManager);
			}
		}
		else if(ePushMode == PushMode.FreeGoods)
		{
			string freeGoodsTitle = string.Empty;
			string freeGoodsTips  = string.Empty;
			string freeGoodsIntro  = string.Empty;

			// The title depends on the triggering window, while the tips and intro text depend on
			// the boost type.
			if(ePushWindow == PushWindow.openBoards)
				freeGoodsTitle = "幸运奖励";
			else if(ePushWindow == PushWindow.openActivity)
				freeGoodsTitle = "激励奖励";
			else if(ePushWindow == PushWindow.openLeague)
				freeGoodsTitle = "开局奖励";

			if(eFreeGoodsType == ShopItemType.ShieldOnce)
			{
				freeGoodsTips  = "别气馁，加油吧！";
				freeGoodsIntro = "道具时间内，免疫所有伤害！";
			}
			else if(eFreeGoodsType == ShopItemType.Shield)
			{
				freeGoodsTips  = "你是第"+game.Director.UserSettings.randomValue.ToString()+"位幸运玩家!";
				freeGoodsIntro = "获得2个保护罩！";
			}
			else if(eFreeGoodsType == ShopItemType.Headstart)
			{
				freeGoodsTips = "开始摩擦吧!";
				freeGoodsIntro = "游戏开场触发飞行效果!！";			
			}

			freeGoodsPivot.transform.Find("Title").gameObject.GetComponent<UILabel>().text = freeGoodsTitle;
			freeGoodsPivot.transform.Find("icon").gameObject.GetComponent<UISprite>().spriteName = sfreeGoodsTexture;
			freeGoodsPivot.transform.Find("Message").gameObject.GetComponent<UILabel>().text = freeGoodsIntro;
			freeGoodsPivot.transform.Find("tips").gameObject.GetComponent<UILabel>().text = freeGoodsTips;
			freeGoodsPivot.transform.Find("num").gameObject.GetComponent<UILabel>().text = "x"+freeGoodNums.ToString();
		}
		
		// Each panel is enabled only for its own modes and disabled otherwise, so panels from an
		// earlier push are switched off.
		boardPivot.SetActive(ePushMode == PushMode.skateboard || ePushMode == PushMode.scooter);
		characterPivot.SetActive(ePushMode == PushMode.character);
		packagePivot.SetActive(ePushMode == PushMode.superBox || ePushMode == PushMode.doubleGold);
		vipPivot.SetActive(ePushMode == PushMode.VIP);
		premiumPackrPivot.SetActive(ePushMode == PushMode.premiumPack);
		freeGoodsPivot.SetActive(ePushMode == PushMode.FreeGoods);

		// Free pushes, and pushes whose settings set ShowBuyEnabled, use buyGet; all others use
		// buy.
		if(ePushMode == PushMode.FreeGoods || (game.Director.UserSettings.gamePushSettings != null 
		   && game.Director.UserSettings.gamePushSettings.ShowBuyEnabled))
		{
			buy.SetActive(false);
			buyGet.SetActive(true);
		}
		else
		{
			buy.SetActive(true);
			buyGet.SetActive(false);
		}

		pushItemBG.SetActive(true);
		// The final label is the prefix plus priceString; a free push overwrites it and also hides
		// the description and background.
		finalPrice.text = "特惠"+priceString;

		if(ePushMode == PushMode.FreeGoods)
		{
			finalPrice.text = "洪福齐天";
			description.gameObject.SetActive(false);
			pushItemBG.SetActive(false);
		}
		
		// Resetting exit to -1 marks the view as open before it is shown. Controller input groups
		// are refreshed after the view appears.
		exit = -1;
		isPushViewOpened = true;
		game.GameMenu.OverlayViews.ShowView<GamePushView>();		
		ControllerInputManager.Instance.RefreshGroups();
	}
	
	private void BuyClicked(UIEvent e)
	{
		// Ignores clicks once an outcome is recorded.
		if(this.exit != -1)
		{
			return;
		}
		
		// exit becomes 0 when BuyPushedItem reports back, whether or not the purchase succeeded;
		// the view callback then fires and the open flag clears.
		BuyPushedItem((bool Succeeded) => {
			this.exit = 0;
			if(callback != null)
			{
				callback();
			}
			isPushViewOpened = false;
		});
	}
	
	private void CloseClicked(UIEvent e)
	{
		// After the first outcome, later clicks do nothing, so the callback runs once per show.
		if(this.exit != -1)
		{
			return;
		}

		this.exit = 1;

		if(callback != null)
		{
			callback();
		}
		isPushViewOpened = false;
	}
	
	public bool Finished
	{
		get
		{
			// False while open and before any show, because exit starts at -1.
			return (!(exit == -1));
		}
	}
	
	public int ExitCode
	{
		get
		{
			// 0 after a buy attempt reported back, 1 after closing or when nothing was shown, -1
			// while open.
			return exit;
		}
	}

	/// <summary>
	/// Buys according to ePushMode and currentPushItemName as Show left them, then reports success
	/// through the callback. Boards and characters are created and saved here on success; bundle
	/// purchases only forward the status.
	/// </summary>
	public void BuyPushedItem(Action<bool> callback)
	{
		if(ePushMode == PushMode.scooter || ePushMode == PushMode.skateboard)
		{
			// A board with store product info is bought through the store flow. Otherwise a
			// temporary ShopItem is priced from the board definition.
			InAppProduct iap = getBoardInAppProductInfo();
			if(iap != null)
			{
				// On success the board entity is created, settings are saved, LevelUpBoard and
				// BuyBoard fire, and the bought view runs. The callback runs for success and
				// failure alike.
				FiberCtrl.Pool.Run(IAPHelper.BuyAppPurchase(game.Director, iap, delegate(InAppPurchaseStatus status) {
					if(InAppPurchaseStatus.Succeeded == status)
					{
						BoardDefinition boardDef = game.Director.boardDatabase.GetBoardFromName(currentPushItemName);
						Board board = game.Director.UserSettings.Boards.Create(boardDef);
						game.SaveUserSettings();
						game.Director.GameEventManager.FireEvent(GameEventType.LevelUpBoard);
						game.Director.GameEventManager.FireEvent(GameEventType.BuyBoard);

						FiberCtrl.Pool.Run(AdProviderKiip.ShowBoardBoughtView(game, board), false);
					}
					if(callback != null)
					{
						callback(InAppPurchaseStatus.Succeeded == status);
					}
					}), false);
			}
			else //绑定场景购买
			{
				BoardDefinition boardDef = game.Director.boardDatabase.GetBoardFromName(currentPushItemName);
				// The temporary item takes its price in the same bucks, coins, store order as Show
				// and is typed LabelSplitter.
				ShopItem boardItem = new ShopItem();
				if(boardDef.Price.BucksPrice > 0)
				{
					boardItem.DiamondPrice = boardDef.Price.BucksPrice;
				}
				else if(boardDef.Price.CoinPrice > 0)
				{
					boardItem.CoinPrice = boardDef.Price.CoinPrice;
				}
				else if(!string.IsNullOrEmpty(boardDef.PartialIAPIdentifier))
				{
					boardItem.IAPIdentifier = boardDef.PartialIAPIdentifier;
				}
				
				
				boardItem.Type = ShopItemType.LabelSplitter;
				
				FiberCtrl.Pool.Run(boardItem.Purchase(game, delegate(bool status) {
					if(status)
					{
						Board board = game.Director.UserSettings.Boards.Create(boardDef);
						game.SaveUserSettings();
						game.Director.GameEventManager.FireEvent(GameEventType.LevelUpBoard);
						game.Director.GameEventManager.FireEvent(GameEventType.BuyBoard);
							
						FiberCtrl.Pool.Run(AdProviderKiip.ShowBoardBoughtView(game, board), false);
					}
					if(callback != null)
					{
						callback(status);
					}
				}), false);
			}

		}
		else if(ePushMode == PushMode.character)
		{
			// The character definition is used without a null check. Its price order is coins,
			// then bucks, then store identifier.
			CharacterDefinition charDef = game.Director.characterDatabase.GetDefinitionFromName(currentPushItemName);
			ShopItem charItem = new ShopItem();

			PriceDefinition priceDef = charDef.Price;
			if(priceDef.CoinPrice > 0)
			{
				charItem.CoinPrice = priceDef.CoinPrice;
			}
			else if(priceDef.BucksPrice > 0)
			{
				charItem.DiamondPrice = priceDef.BucksPrice;
			}
			else if(!string.IsNullOrEmpty(charDef.PartialIAPIdentifier))
			{
				charItem.IAPIdentifier = charDef.PartialIAPIdentifier;
			}
			
			charItem.Type = ShopItemType.LimitedRole;
			
			if(charItem != null)
			{
				FiberCtrl.Pool.Run(charItem.Purchase(game, delegate(bool status) {
					if(status)
					{
						// On success the character is created, settings are saved and
						// LevelUpCharacter fires before the bought view runs.
						Character characterEnt = game.Director.UserSettings.Characters.Create(charDef);
						game.SaveUserSettings();
						game.Director.GameEventManager.FireEvent(GameEventType.LevelUpCharacter);
						
						FiberCtrl.Pool.Run(AdProviderKiip.ShowCharacterBoughtView(game, characterEnt), false);
					}
					if(callback != null)
					{
						callback(status);
					}
				}), false);
			}
		}
		else if(ePushMode == PushMode.premiumPack)
		{
			// When the configured shop item is not found, no purchase starts and the callback is
			// not invoked.
			ShopItem premiumPackItem = game.Director.ConfigurationManager.Config.FindShopItemWithIAPIdentifier(currentPushItemName);
			if(premiumPackItem != null)
			{
				FiberCtrl.Pool.Run(premiumPackItem.Purchase(game,  delegate(bool status) {
					if(callback != null)
					{
						callback(status);
					}
				}), false);
			}
		}
		else if(ePushMode == PushMode.superBox)
		{
			ShopItem superBox = game.Director.ConfigurationManager.Config.FindShopItem(ShopItemType.SuperBox, -1);
			if(superBox != null)
			{
				FiberCtrl.Pool.Run(superBox.Purchase(game,  delegate(bool status) {
					if(callback != null)
					{
						callback(status);
					}
				}), false);
			}
		}
		else if(ePushMode == PushMode.doubleGold)
		{
			ShopItem doubleGold = game.Director.ConfigurationManager.Config.FindShopItem(ShopItemType.DoubleGold, -1);
			if(doubleGold != null)
			{
				FiberCtrl.Pool.Run(doubleGold.Purchase(game,  delegate(bool status) {
					if(callback != null)
					{
						callback(status);
					}
				}), false);
			}
		}
		else if(ePushMode == PushMode.shopitemShieldOnce)
		{
			ShopItem shieldItem = game.Director.ConfigurationManager.Config.FindShopItem(ShopItemType.ShieldOnce, 60);
			if(shieldItem != null)
			{
				FiberCtrl.Pool.Run(shieldItem.Purchase(game,  delegate(bool status) {
					if(callback != null)
					{
						callback(status);
					}
				}), false);
			}
		}
		else if(ePushMode == PushMode.VIP)
		{
			// Buys through the SDK under the id "vip". On success, and only if VIP was off, it
			// enables VIP and grants coins, headstarts, shields and final blasts parsed from
			// ActivityTab.laText[0..3], plus two free gear boxes. It records the gift time from
			// the stored "current_activity_time" value, saves, notifies and calls back with true.
			// int.Parse throws on non-numeric text.
			SdkWorkManager.instance.purchase("vip", delegate(string identify, PayStatus result, object data) {
				if(result == PayStatus.Success)
				{
					//获取vip内容预设
					if(game.Director.UserSettings.vip.EnableVip == false)
					{
						game.Director.UserSettings.vip.EnableVip = true;
						int vipCoins = int.Parse(ActivityTab.laText[0]);
						int hs_num = int.Parse(ActivityTab.laText[1]);
						int shield_num = int.Parse(ActivityTab.laText[2]);
						int fb_num = int.Parse(ActivityTab.laText[3]);

						game.Director.UserSettings.Currency.Coins += vipCoins;
						game.Director.UserSettings.vip.LastGetVipGiftTime = TactilePlayerPrefs.GetString("current_activity_time", string.Empty);
						game.Director.UserSettings.Boosts.AddAmountFromShopItemType(ShopItemType.Headstart, hs_num);
						game.Director.UserSettings.Boosts.AddAmountFromShopItemType(ShopItemType.FinalBlast, fb_num);
						game.Director.UserSettings.Boosts.AddAmountFromShopItemType(ShopItemType.Shield, shield_num);
						game.Director.UserSettings.FreeGearBoxeS.NumGearBoxFree += 2;
						
						game.Director.UserSettings.Save();

						// Shows one notification for each ActivityTab.spName entry after the
						// first, each with that entry's sprite and the fb_num amount.
						for(int i=1; i<ActivityTab.spName.Length;i++)
						{
							game.GameMenu.Notification.ShowView<NotificationView>().ShowNotification("+" + Language.FormatNumber(fb_num), string.Empty, NotificationView.MessageType.Coins, 2f, ActivityTab.spName[i]);
						}

						// Refreshes the main menu's VIP button only if the menu view exists.
						MainMenuView mainMenuView = game.GameMenu.GetView<MainMenuView>();
						if( mainMenuView != null )
							mainMenuView.activity.tab.buyVipSuccessButtonUpdate();

						if(callback != null)
							callback(true);
					}
				}
			} ," ");
		}
		else if(ePushMode == PushMode.FreeGoods)
		{
			// Grants the free boost directly, without a store. Counts and icons match those Show
			// displayed, and each boost sets its own freePushSetting flag. Example: Shield grants
			// 2 shields and sets LuckyReward; ShieldOnce also adds 3 to the purchase records.
			int	freeGoodsOfNums = 0;
			string freeGoodsTexture = string.Empty;

			if(eFreeGoodsType == ShopItemType.Shield)
			{
				freeGoodsOfNums = 2;
				freeGoodsTexture = "gui_shop_icon_shield";
				game.Director.UserSettings.freePushSetting.LuckyReward = true;
			}
			else if(eFreeGoodsType == ShopItemType.ShieldOnce)
			{
				freeGoodsOfNums = 3;
				freeGoodsTexture = "gui_modifier_icons_shield";
				game.Director.UserSettings.freePushSetting.EncourageReward = true;
				game.Director.UserSettings.purchaseRecords.addShopItem(ShopItemType.ShieldOnce, freeGoodsOfNums);
			}
			else if(eFreeGoodsType == ShopItemType.Headstart)
			{
				freeGoodsOfNums = 2;
				freeGoodsTexture = "gui_shop_icon_headstart";
				game.Director.UserSettings.freePushSetting.FirstStartReward = true;
			}
		
			// With any other type the count stays 0, so nothing is added, yet the notification,
			// save and callback(true) still run.
			game.Director.UserSettings.Boosts.AddAmountFromShopItemType(eFreeGoodsType, freeGoodsOfNums);
			game.GameMenu.Notification.ShowView<NotificationView>().ShowNotification("+" + Language.FormatNumber(freeGoodsOfNums), string.Empty, NotificationView.MessageType.Coins, 2f, freeGoodsTexture);
			game.Director.UserSettings.Save();

			if(callback != null)
				callback(true);
		}
	}

	/// <summary>
	/// Returns null when the board is unknown or has no store product info; BuyPushedItem then uses
	/// the ShopItem path.
	/// </summary>
	private InAppProduct getBoardInAppProductInfo()
	{
		BoardDefinition boardDef = game.Director.boardDatabase.GetBoardFromName(currentPushItemName);
		if(boardDef != null)
		{
			InAppProductTactileInfo iapInfo = game.Director.ConfigurationManager.Config.FindInAppProductInfoFromPartialId(boardDef.PartialIAPIdentifier);
			if(iapInfo != null)
			{
				return new InAppProduct(iapInfo);
			}
		}

		return null;
	}

	/// <summary>
	/// Picks a random unowned item for openAllShop and openContinueView and sets ePushMode as a
	/// side effect. Other windows return an empty string with MAX_PUSHMODE. setItemNameDict must
	/// have run first, or the dictionary reads throw.
	/// </summary>
	private string getRandomPushItemName(PushWindow ePushWindow)
	{
		string item = string.Empty;
		PushMode pushMode = PushMode.MAX_PUSHMODE;

		switch(ePushWindow)
		{
		case PushWindow.openAllShop:
		case PushWindow.openContinueView:
			if(itemNameDict["characteres"].Count > 0
			   || itemNameDict["skateboard"].Count > 0
			   || itemNameDict["scooters"].Count > 0)
			{
				// With no characters left, it picks whichever board list is non-empty, or chooses
				// at random when both have items.
				if(itemNameDict["characteres"].Count == 0)
				{
					if(itemNameDict["skateboard"].Count == 0)
						pushMode = PushMode.scooter;
					else if(itemNameDict["scooters"].Count == 0)
						pushMode = PushMode.skateboard;
					else
					{
						// Range(0, 100) returns 0 to 99, so "key > 50" holds for 49 values: 49%
						// for the first option and 51% for the second.
						int key = UnityEngine.Random.Range(0, 100);
						if(key > 50)
							pushMode = PushMode.scooter;
						else
							pushMode = PushMode.skateboard;
					}
				}
				else if(itemNameDict["scooters"].Count == 0)
				{
					if(itemNameDict["skateboard"].Count == 0)
						pushMode = PushMode.character;
					else if(itemNameDict["characteres"].Count == 0)
						pushMode = PushMode.skateboard;
					else
					{
						int key = UnityEngine.Random.Range(0, 100);
						if(key > 50)
							pushMode = PushMode.character;
						else
							pushMode = PushMode.skateboard;
					}
				}
				else if(itemNameDict["skateboard"].Count == 0)
				{
					if(itemNameDict["scooters"].Count == 0)
						pushMode = PushMode.character;
					else if(itemNameDict["characteres"].Count == 0)
						pushMode = PushMode.scooter;
					else
					{
						int key = UnityEngine.Random.Range(0, 100);
						if(key > 50)
							pushMode = PushMode.character;
						else
							pushMode = PushMode.scooter;
					}
				}
				else 
				{
					// All three lists have items: 51 to 99 (49%) gives character, 26 to 50 (25%)
					// gives scooter, and 0 to 25 (26%) gives skateboard.
					int key = UnityEngine.Random.Range(0, 100);
					if(key>50)
						pushMode = PushMode.character;
					else if(key>25)
						pushMode = PushMode.scooter;
					else
						pushMode = PushMode.skateboard;
				}
			}
			break;
		}

		ePushMode = pushMode;

		int itemIndex = 0;
		switch(pushMode)
		{
		case PushMode.character:
			// The integer Range excludes its upper bound, so the index falls within the list.
			itemIndex = UnityEngine.Random.Range(0, itemNameDict["characteres"].Count);
			item = itemNameDict["characteres"][itemIndex];
			break;
		case PushMode.scooter:
			itemIndex = UnityEngine.Random.Range(0, itemNameDict["scooters"].Count);
			item = itemNameDict["scooters"][itemIndex];
			break;
		case PushMode.skateboard:
			itemIndex = UnityEngine.Random.Range(0, itemNameDict["skateboard"].Count);
			item = itemNameDict["skateboard"][itemIndex];
			break;
		case PushMode.premiumPack:
			item = "premium_pack";
			break;
		case PushMode.superBox:
			item = "superbox";
			break;
		case PushMode.doubleGold:
			item = "doublegold";
			break;
		case PushMode.VIP:
			item = "vip";
			break;

		}

		return item;
	}
}
