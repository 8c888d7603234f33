/*
 * Holds the board definitions together with per-rarity upgrade price tables and ability
 * descriptions, and runs the flows for buying and upgrading boards with coins, bucks or in-app
 * purchases. Lookups are linear scans over the serialized lists. UpgradeBoard and BuyBoard start a
 * purchase on the fiber pool. On success they change the user's owned boards, save user settings
 * and fire game events; the callback then gets the same success flag on every path. Upgrade prices
 * are found by rarity and then indexed by the board's current level.
 */
using System.Collections.Generic;
using UnityEngine;
using System;


public class BoardDatabase : EntityDatabase<BoardDefinition>
{
   
	public List<BoardType> boardTypes;
    public List<AbilityData> abilities;

	
	/// <summary>
	/// One entry per rarity is expected; FindUpgradePrice returns the first entry whose rarity
	/// matches, so any later duplicates are ignored.
	/// </summary>
	public List<UpgradePrice> upgradePrices = new List<UpgradePrice>(); 

   
    public float GetDeltaValue(PowerupType powerup)
    {
        return 0f;
    }
      
    public int GetOrder(PowerupType powerup)
    {
        return 0;
    }

	public Vector2 GetMinMaxPowerupValue(PowerupType powerUpType)
	{
        return new Vector2(1f,2f);
	}

	private UpgradePrice FindUpgradePrice(BoardRarity rarity)
	{
		for (int i = 0; i < upgradePrices.Count; ++i)
		{
			if (upgradePrices[i].rarity == rarity)
				return upgradePrices[i];
		}

		return null;
	}

	public float GetProbabilityWeight(BoardRarity rarity)
	{
		UpgradePrice upgradePrice = FindUpgradePrice (rarity);
		if (upgradePrice == null)
			return 0;
		return upgradePrice.ProbabilityWeight;
	}

	/// <summary>
	/// Returns the cost of going up from the given level, or 0 when the rarity has no entry or the
	/// level is outside the table. With prices [100, 250, 500], level 1 costs 250 and level 3
	/// yields 0, which BoardManager reads as fully upgraded.
	/// </summary>
	public int GetUpgradePrice(BoardRarity rarity, int level)
	{
		UpgradePrice upgradePrice = FindUpgradePrice (rarity);
		if (upgradePrice == null)
			return 0;
		if (level < 0 || level >= upgradePrice.prices.Count)
			return 0;
		return upgradePrice.prices[level];
	}

	[Serializable]
	public class BoardType
	{
		public BoardModifierType ModifierType;
		public string Name;
		public string PluralisName;
		public int Order;
	}
	[Serializable]
	public class UpgradePrice
	{
		public BoardRarity rarity;
		public float ProbabilityWeight;
		public List<int> prices = new List<int>();
	}
    [Serializable]
    public class AbilityData
    {
		public SpecialAbility ability;
        public string Description;
    }
   
    public enum BoardModifierType
    {
        Score,
        Coin,
        CoinStreak
    }

    #region Utility Methods
	/// <summary>
	/// Counts definitions in this database, not owned boards, that share the given definition's
	/// board type name, so a listed definition counts itself.
	/// </summary>
	public int CountBoardsOfType(BoardDefinition boardDefinition)
	{
        int count = 0;
		for (int i = 0; i < entities.Count; ++i) 
		{
			if (boardDefinition.boardType.Name == entities[i].boardType.Name) 
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Sums the modifier of every same-type definition as if each were at maxLevel; with
	/// startingValue 1 and deltaValue 0.5, one board adds 1 + 24 * 0.5 = 13.
	/// </summary>
	public float GetModifierTotalOfType(Game game, BoardDefinition boardDefinition, int maxLevel = 24)
	{
		float total = 0;
		for (int i = 0; i < entities.Count; ++i) 
		{
			if (entities[i].boardType.Name == boardDefinition.boardType.Name) 
			{
				total += entities[i].GetModifierValue(game, maxLevel);
			}
		}
		return total;
	}
    //Upgrade the board
    //--------------------------------------------------
    public void UpgradeBoard(Game game, Board board, System.Action<bool> callback)
    {
    	ShopItem shopItem = new ShopItem ();
    	// The price comes from the level before the upgrade, so the amount charged is the same
    	// value later passed to the level-up view.
    	shopItem.CoinPrice = GetUpgradePrice (board.Definition.rarity, board.Level);
    	shopItem.Type = ShopItemType.LabelSplitter;
    	FiberCtrl.Pool.Run (shopItem.Purchase (game, (bool succed) =>
	    {
	    	if(succed)
	    	{
		    	board.Level++;
				// Checked after the increment so the board just upgraded is included in the
				// maxed-out test.
				if(game.Director.UserSettings.Boards.IsAnyBoardMaxedOut(game.Director.boardDatabase))
				{
					game.Director.GameEventManager.FireEvent(GameEventType.MaxOutAnyBoard);
				}
		        game.SaveUserSettings();
		        game.Director.GameEventManager.FireEvent (GameEventType.LevelUpBoard);
                FiberCtrl.Pool.Run(AdProviderKiip.ShowBoardLevelUpView(game, board, shopItem.CoinPrice), false);
	        }
	        if(callback != null) callback(succed);
	    }), false);
    }

    //Buy the board
    //--------------------------------------------------
    public BoardDefinition FindBoardDefinitionWithPartialInAppId(string id)
    {
        foreach (BoardDefinition boardDef in entities)
        {
            if (boardDef.PartialIAPIdentifier == id)
            {
                return boardDef;
            }
        }

        return null;
    }

    /// <summary>
    /// The in-app path is used whenever the configuration has a product for this board's partial
    /// identifier; otherwise the board is sold for bucks or coins.
    /// </summary>
    public void BuyBoard(Game game, BoardDefinition boardDefinition, System.Action<bool> callback)
    {
		// check for IAP
		InAppProductTactileInfo productInfo = game.Director.ConfigurationManager.Config.FindInAppProductInfoFromPartialId(boardDefinition.PartialIAPIdentifier);
		if (productInfo != null)
		{
			InAppProduct product = new InAppProduct(productInfo);
			FiberCtrl.Pool.Run(IAPHelper.BuyAppPurchase(game.Director, product, (InAppPurchaseStatus status) =>
			{			
				if (status == InAppPurchaseStatus.Succeeded)
				{
					game.Director.UserSettings.Boards.Current = game.Director.UserSettings.Boards.Create(boardDefinition);
					game.SaveUserSettings();
					game.Director.GameEventManager.FireEvent(GameEventType.LevelUpBoard);
					game.Director.GameEventManager.FireEvent(GameEventType.BuyBoard);
                    FiberCtrl.Pool.Run(AdProviderKiip.ShowBoardBoughtView(game, game.Director.UserSettings.Boards.Current), false);
				}
				
				if (callback != null)
					callback(status == InAppPurchaseStatus.Succeeded);
				
			}), false);
			// Returning here keeps an in-app board from also being charged through the coin shop.
			return;
		}

		// it wasn't an IAP so buy it with in-game coins/bucks instead
    	ShopItem shopItem = new ShopItem();
		// A positive bucks price takes precedence and leaves the coin price unset, so the shop
		// item carries one currency.
		if (boardDefinition.Price.BucksPrice > 0)
			shopItem.DiamondPrice = boardDefinition.Price.BucksPrice;
		else
			shopItem.CoinPrice = boardDefinition.Price.CoinPrice;
    	shopItem.Type = ShopItemType.LabelSplitter;
    	FiberCtrl.Pool.Run(shopItem.Purchase(game, (bool succed) =>
	    {       
            if (succed)
            {
	            game.Director.UserSettings.Boards.Current = game.Director.UserSettings.Boards.Create(boardDefinition);
		        game.SaveUserSettings();
		        game.Director.GameEventManager.FireEvent(GameEventType.LevelUpBoard);
                game.Director.GameEventManager.FireEvent(GameEventType.BuyBoard);
                FiberCtrl.Pool.Run(AdProviderKiip.ShowBoardBoughtView(game, game.Director.UserSettings.Boards.Current), false);
	        }
            if (callback != null)
                callback(succed);
	    }), false);
    }

    /// <summary>
    /// Never returns null: an unknown ability yields a placeholder whose Description is "None".
    /// </summary>
    public AbilityData GetAbilityData(SpecialAbility ability)
    {
        for (int i = 0; i < abilities.Count; ++i)
        {
            if (abilities[i].ability == ability)
            {
                return abilities[i];
            }
        }

        return new AbilityData() { Description = "None" };
    }

	public BoardDefinition GetBoardFromName(string name)
	{
		for (int i = 0; i < entities.Count; ++i) 
		{
			if(entities[i].Name == name)
				return entities[i];
		}
		return null;
	}

	/// <summary>
	/// Owned boards sort before unowned ones. Owned boards are ordered by price descending (b
	/// compared with a) and unowned ones ascending. Owning a 500-coin and a 900-coin scooter
	/// returns the 900-coin one, and owning none returns the cheapest. Null when no definition has
	/// the class.
	/// </summary>
	public BoardDefinition GetFirstBoardOfClass(BoardManager boardManager, BoardDefinition.BoardClass boardClass)
	{
		List<BoardDefinition> matchingBoards = new List<BoardDefinition>();
		for (int i = 0; i < entities.Count; ++i) 
		{
			if(entities[i].boardClass == boardClass)
				matchingBoards.Add(entities[i]);
		}

		if(matchingBoards.Count == 0)
			return null;

		if(matchingBoards.Count > 1)
		{
			matchingBoards.Sort((BoardDefinition a, BoardDefinition b) => 
			{
				bool hasA = boardManager.GetEntityFromDefinition(a) != null;
				bool hasB = boardManager.GetEntityFromDefinition(b) != null;

				if(hasA == hasB)
					return hasA ? b.ComparePurchasePrices(a) : a.ComparePurchasePrices(b);
				else if(hasA)
					return -1;
				return 1;
			});
		}
		return matchingBoards[0];
	}

	#endregion
}
