/*
 * Tracks the boards a player owns and picks what to offer next: a weighted random free board, the
 * next board to upgrade or the next one to buy. Upgrade state is read through
 * BoardDatabase.GetUpgradePrice, where 0 or less means no further upgrade. TryFindNextBuyableBoard
 * chains the upgrade and purchase searches, and both searches put boards of the current board's
 * type first. Ownership is decided by matching definitions through GetEntityFromDefinition.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BoardManager : EntityManager<BoardDefinition, Board>
{
    public BoardManager() : base() { }
	
	[JsonSerializable("entities", JsonOption.Container, typeof(Board))]
	public override List<Board> Entities 
	{ 
		get { return entities; } 
		set { entities = value; }
	}

    /// <summary>
    /// Eligible definitions have a coin or bucks price, no in-app identifier and no owned board. A
    /// running sum picks one by ProbabilityWeight: weights 1 and 3 give sum 4, and a roll of 2.5
    /// passes the first step (1) and lands in the second (4).
    /// </summary>
    private BoardDefinition FindRandomBoard (BoardDatabase database)
    {
        List<BoardDefinition> availableDefinitions = new List<BoardDefinition>();
        
        foreach (BoardDefinition definition in database.entities)
		{
            if(definition.Price.CoinPrice <= 0 && definition.Price.BucksPrice <= 0)
				continue;

            if(!string.IsNullOrEmpty(definition.PartialIAPIdentifier))
                continue;

            if (GetEntityFromDefinition(definition) == null)
                availableDefinitions.Add (definition);
		}
        
        if (availableDefinitions.Count == 0)
            return null;
		
        if (availableDefinitions.Count == 1)
            return availableDefinitions[0];
		
		float sum = 0;
		for (int i = 0; i < availableDefinitions.Count; ++i)
            sum += availableDefinitions[i].ProbabilityWeight;
		
		float randomWeight = UnityEngine.Random.Range(0, sum);
		float sumStep = 0;
		for (int i = 0; i < availableDefinitions.Count; ++i)
		{
            sumStep += availableDefinitions[i].ProbabilityWeight;
			if (randomWeight <= sumStep)
                return availableDefinitions[i];
		}
		
        // Reached only when no running sum reaches the roll, for example through float rounding.
        return availableDefinitions[0];
    }

	public Board GiveRandomBoard(BoardDatabase database)
	{
        BoardDefinition definition = FindRandomBoard (database);
        if (definition == null)
            return null;
		
        // The new board also becomes the current board.
        return Current = Create (definition);
	}

	/// <summary>
	/// Unlike BoardDatabase.CountBoardsOfType, this counts owned boards only.
	/// </summary>
	public int CountBoardsOfType(BoardDefinition boardDefinition)
	{
		int count = 0;
		for (int i = 0; i < entities.Count; ++i) 
		{
			if (boardDefinition.boardType.Name == entities[i].Definition.boardType.Name) 
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Each owned board of the type contributes its value at its own level.
	/// </summary>
	public float GetModifierValueOfType(Game game, BoardDefinition boardDefinition)
	{
		float value = 0;
		for (int i = 0; i < entities.Count; ++i) 
		{
			if (entities[i].Definition.boardType.Name == boardDefinition.boardType.Name) 
			{
				value += entities[i].GetModifierValue(game);
			}
		}
		return value;
	}

	/// <summary>
	/// Candidates are owned boards that still have an upgrade price. Boards of the current board's
	/// type come first, lowest level first within each group, so with same-type boards at levels 3
	/// and 1 the level 1 board is returned.
	/// </summary>
	public Board FindNextUpgradableBoard(Board currentBoard, BoardDatabase boardDatabase)
	{
		List<Board> ordered = new List<Board>();
		for (int i = 0; i < entities.Count; ++i)
		{
			Board board = entities[i];
			int price = boardDatabase.GetUpgradePrice(board.Definition.rarity, board.Level);
			if (price <= 0)
				continue;
			ordered.Add(board);
		}

		if (ordered.Count == 0)
			return null;

		ordered.Sort((Board x, Board y) =>
		{
			if (x.Definition.boardType.Name.Equals(currentBoard.Definition.boardType.Name) && y.Definition.boardType.Name.Equals(currentBoard.Definition.boardType.Name))
			{
				return x.Level.CompareTo(y.Level);
			}
			if (x.Definition.boardType.Name.Equals(currentBoard.Definition.boardType.Name))
			{
				return -1;
			}
			if (y.Definition.boardType.Name.Equals(currentBoard.Definition.boardType.Name))
			{
				return 1;
			}
			return x.Level.CompareTo(y.Level);
		});

		return ordered[0];

	}

    /// <summary>
    /// Returns true whenever the product belongs to a board, even one already owned; in that case
    /// nothing is created or saved.
    /// </summary>
    public bool TryHandleIAPPurchase(GameDirector director, InAppProduct product)
    {
        foreach (BoardDefinition boardDef in director.boardDatabase.entities)
        {
            if (boardDef.PartialIAPIdentifier == product.TactileInfo.PartialIdentifier)
            {
                if (director.UserSettings.Boards.GetEntityFromDefinition(boardDef) == null)
                {
                    director.UserSettings.Boards.Current = director.UserSettings.Boards.Create(boardDef);
                    director.UserSettings.Save();
                }
                return true;
            }
        }

        return false;
    }
	
	/// <summary>
	/// Unowned boards of the current type come first, and each group is ordered with
	/// ComparePurchasePrices. Null when every definition is owned.
	/// </summary>
	public BoardDefinition FindNextPurchasableBoard(Board currentBoard, BoardDatabase boardDatabase)
	{
		List<BoardDefinition> ordered = new List<BoardDefinition>();
		
		// find all boards which are not bought
		for (int i = 0; i < boardDatabase.entities.Count; ++i)
		{
			if (GetEntityFromDefinition(boardDatabase.entities[i]) != null)
				continue;
			ordered.Add (boardDatabase.entities[i]);
		}
		
		if (ordered.Count == 0)
			return null;
		
		// sort the boards so that boards which are the same board type is displayed as the next board to buy
		ordered.Sort ((BoardDefinition x, BoardDefinition y) => 
		{
			if (x.boardType.Name.Equals(currentBoard.Definition.boardType.Name) && y.boardType.Name.Equals(currentBoard.Definition.boardType.Name))
			{
                return x.ComparePurchasePrices(y);
			}
			if (x.boardType.Name.Equals(currentBoard.Definition.boardType.Name))
			{
				return -1;
			}
            if (y.boardType.Name.Equals(currentBoard.Definition.boardType.Name))
			{
				return 1;
			}
            return x.ComparePurchasePrices(y);
		});

		return ordered[0];
	}

	/// <summary>
	/// Returns false when an upgrade is available, preferring the current board, with
	/// upgradableBoard and upgradePrice set. Returns true when nothing can be upgraded;
	/// upgradableBoard is then null and upgradePrice holds the current board's non-positive price.
	/// boardToBuy can still be null if everything is owned.
	/// </summary>
	public bool TryFindNextBuyableBoard(Board currentBoard, BoardDatabase boardDatabase, out Board upgradableBoard, out int upgradePrice, out BoardDefinition boardToBuy)
	{
		upgradableBoard = currentBoard;
		boardToBuy = null;
		
		upgradePrice = boardDatabase.GetUpgradePrice(upgradableBoard.Definition.rarity, upgradableBoard.Level);
		if (upgradePrice > 0)
			return false;

		upgradableBoard = FindNextUpgradableBoard(currentBoard, boardDatabase);
		if (upgradableBoard != null)
		{
			upgradePrice = boardDatabase.GetUpgradePrice(upgradableBoard.Definition.rarity, upgradableBoard.Level);
			return false;
		}
	
		boardToBuy = FindNextPurchasableBoard(currentBoard, boardDatabase);
		return true;
    }
	public bool IsEveryThingUpgraded(BoardDatabase boardDatabase)
	{
		// A count mismatch means some definition is not owned yet.
		if (entities.Count != boardDatabase.entities.Count)
			return false;

		for (int i = 0; i < entities.Count; ++i)
		{
			if (boardDatabase.GetUpgradePrice(entities[i].Definition.rarity, entities[i].Level) > 0)
				return false;
		}
		return true;
	}
	
	public void UpgradeAll(BoardDatabase boardDatabase)
	{
		for (int i = 0; i < boardDatabase.entities.Count; ++i)
		{
			Board board = GetEntityFromDefinition(boardDatabase.entities[i]);
			if (board == null)
			{
				board = Create(boardDatabase.entities[i]);
			}
			// Level 24 matches the default maxLevel of BoardDatabase.GetModifierTotalOfType;
			// nothing is saved here.
			board.Level = 24;

		}
	}

	/// <summary>
	/// A board whose rarity has no price table also counts, since GetUpgradePrice returns 0 for it.
	/// </summary>
	public bool IsAnyBoardMaxedOut(BoardDatabase boardDatabase)
	{
		for (int i = 0; i < entities.Count; ++i)
		{
			if (boardDatabase.GetUpgradePrice(entities[i].Definition.rarity, entities[i].Level) <= 0)
			{
				return true;
			}
		}
		return false;
	}
}
