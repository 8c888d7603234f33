/*
 * Grants a box's prizes through the user settings and lists each one as a line in contentLabel.
 * Initialize must run before Open, which reads game. Show picks the box type and resets opened and
 * finished. Open does all the granting and saves once. Close only marks the view finished and
 * clears the custom contents. The caller polls Finished to learn when the player is done.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Opens a box and grants what it holds. A gear box holds one prize and a super box three: a token
/// when the token manager has one due for a box, otherwise a boost or coins; a super box may also
/// hold a board. A custom box holds CustomBoxList and/or CustomTokenAmount of CustomTokenToGive.
/// The first click opens the box, the next closes the view.
/// </summary>
public class GearBoxView : View, IGameView
{
	public enum BoxType
	{
		GearBox,
		SuperGearBox,
		RankUpGearBox,
		SuperBox,
		Gear,
		SuperGear,
		Custom
	}

	public UILabel titleLabel;
	public UILabel contentLabel;

	public int gearBoxPrizes = 1;
	public int superBoxPrizes = 3;
	public int coinPrize = 250;

	[System.NonSerialized]
	public List<ShopItem> CustomBoxList;
	[System.NonSerialized]
	public TokenDefinition CustomTokenToGive;
	[System.NonSerialized]
	public int CustomTokenAmount;

	private static readonly ShopItemType[] boostPrizes = new ShopItemType[] { ShopItemType.Headstart, ShopItemType.Shield, ShopItemType.FinalBlast };

	private Game game;
	private BoxType boxType;
	private BoardDefinition boardToGive;
	private bool opened;
	private bool finished;

	public void Initialize(GameMenu gameMenu)
	{
		game = gameMenu.Game;
	}

	public bool Finished
	{
		get { return finished; }
	}

	public void Show(BoxType type, BoardDefinition board = null)
	{
		boxType = type;
		boardToGive = board;
		opened = false;
		finished = false;

		if (titleLabel != null)
		{
			titleLabel.text = Language.Get(IsSuper ? "SUPER_BOX" : "GEARBOX");
		}
		if (contentLabel != null)
		{
			contentLabel.text = string.Empty;
		}
		ControllerInputManager.Instance.RefreshGroups();
	}

	/// <summary>
	/// RankUpGearBox, GearBox, Gear and Custom all count as ordinary boxes here, and Custom never
	/// reaches the prize loop.
	/// </summary>
	bool IsSuper
	{
		get { return boxType == BoxType.SuperGearBox || boxType == BoxType.SuperBox || boxType == BoxType.SuperGear; }
	}

	void OpenClicked(UIEvent e)
	{
		if (finished)
		{
			return;
		}
		if (opened)
		{
			Close();
			return;
		}
		Open();
	}

	/// <summary>
	/// Closing an unopened box still opens it first, so its prizes are granted and saved before the
	/// view finishes.
	/// </summary>
	void CloseClicked(UIEvent e)
	{
		if (finished)
		{
			return;
		}
		if (!opened)
		{
			Open();
		}
		Close();
	}

	void Open()
	{
		opened = true;
		game.Director.Sounds.openGearBox.Play();

		StringBuilder content = new StringBuilder();
		if (boxType == BoxType.Custom)
		{
			if (CustomTokenToGive != null && CustomTokenAmount > 0)
			{
				GiveToken(CustomTokenToGive, CustomTokenAmount, content);
			}
			if (CustomBoxList != null)
			{
				foreach (ShopItem item in CustomBoxList)
				{
					GiveItem(item, content);
				}
			}
		}
		else
		{
			// For example, a super box rolls three times, and each roll asks the token manager
			// before falling back to a random boost or coins.
			int prizes = IsSuper ? superBoxPrizes : gearBoxPrizes;
			for (int i = 0; i < prizes; i++)
			{
				TokenDefinition token = game.Director.UserSettings.Tokens.FindRandomGearboxToken();
				if (token != null)
				{
					GiveToken(token, 1, content);
				}
				else
				{
					GiveItem(RandomPrize(), content);
				}
			}
			// A board passed to Show takes the place of the random board chance, even for a super
			// box.
			if (boardToGive != null)
			{
				game.Director.UserSettings.Boards.Create(boardToGive);
				content.AppendLine(boardToGive.NameCN);
			}
			else if (IsSuper)
			{
				// A super box holds a board by a chance that grows with every super box without one.
				UserSettingsManager settings = game.Director.UserSettings;
				Board board = Random.value < settings.ChanceForBoardInSuperBox ? settings.Boards.GiveRandomBoard(game.Director.boardDatabase) : null;
				if (board != null)
				{
					content.AppendLine(board.Definition.NameCN);
					// A won board drops the chance back to its base value; a miss raises it by the
					// increment.
					settings.ChanceForBoardInSuperBox = game.Settings.baseChanceForBoardInSuperBox;
				}
				else
				{
					settings.ChanceForBoardInSuperBox += game.Settings.incrementChanceForBoardInSuperBox;
				}
			}
		}

		// One save covers every grant made above.
		game.SaveUserSettings();

		if (contentLabel != null)
		{
			// TrimEnd drops the trailing newline left by the last AppendLine.
			contentLabel.text = content.ToString().TrimEnd();
		}
	}

	void Close()
	{
		finished = true;
		// The custom contents are cleared here, so a custom box must be filled again before its
		// next Show.
		CustomBoxList = null;
		CustomTokenToGive = null;
		CustomTokenAmount = 0;
	}

	ShopItem RandomPrize()
	{
		ShopItem item = new ShopItem();
		// Random.Range with ints excludes the upper bound, so the roll is 0 to 3: the first three
		// values pick a boost and 3 gives coinPrize coins, one chance in four each.
		int roll = Random.Range(0, boostPrizes.Length + 1);
		if (roll < boostPrizes.Length)
		{
			item.Type = boostPrizes[roll];
			item.Amount = 1;
		}
		else
		{
			item.Type = ShopItemType.BuyCoins;
			item.Amount = coinPrize;
		}
		return item;
	}

	void GiveItem(ShopItem item, StringBuilder content)
	{
		item.PurchaseSucceded(game);
		// The plural box name is used whenever the amount is not exactly 1.
		content.AppendLine(string.Format("+{0} {1}", Language.FormatNumber(item.Amount), item.GetBoxName(item.Amount != 1)));
	}

	void GiveToken(TokenDefinition token, int amount, StringBuilder content)
	{
		TokenManager tokens = game.Director.UserSettings.Tokens;
		tokens.IncrementToken(token.ID, amount);
		content.AppendLine(string.Format("+{0} {1}", Language.FormatNumber(amount), tokens.GetTokenEntityName(token)));
	}
}
