/*
 * Drives the board selection tab of the main menu. The scroll list's selection feeds UpdateStats
 * and UpdateButton, which fill the name, level, ownership, type-bonus and ability panels and, when
 * the selected board is owned, make it the user's current board. Buy and upgrade clicks from the
 * upgrade button go to the board database, whose callbacks refresh the panels, reload character
 * boards and log analytics. Initialize has to run first: it sets gameMenu, director and
 * boardDatabase, which the other methods read, and OnEnable only subscribes to game events once
 * gameMenu is set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MainMenuBoards : MonoBehaviour
{
	public MainMenuBoardsScrollList scrollList;
	public UILabel nameLabel;
	public UILabel levelLabel;
	public GameObject levelPivot;
	public GameObject notPuchasedPivot;
	public GameObject boardDisplay;
	public GameObject adDisplay;
	public UIButtonSimple adButton;
	public MainMenuBoardsUpgradeButton upgradeButton;
	
	public GameObject normalPivot;
	public GameObject specialPivot;

	public UILabel normalOwnedTitle;
	public UILabel normalOwnedAmount;
	public UILabel bonusTitle;
	public UILabel bonusAmountValue;
	public UILabel bonusAmountType;

	public UILabel specialAbilityLabel;
	
	public GameObject playButton;
	public GameObject previewButton;

	private GameDirector director;
	private GameMenu gameMenu;
	
	public TypePivot[] types;

	private GameObject selectedBoard;
    private BoardDatabase boardDatabase;
	private Board boardCharactersHaveLoaded;

	/// <summary>
	/// One-shot focus target: InvokeFocusBoard focuses it instead of the current board and then
	/// clears it, so it has to be set again before each focus that needs it.
	/// </summary>
	[NonSerialized]
	public BoardDefinition BoardToFocus;

	[Serializable]
	public class TypePivot
	{
		public string name;
		public GameObject pivot;
	}
	
	public Instantiator2 saleSticker;

	public GameObject specialAbilityPivot;
	
	[Serializable]
	public class AbilityIcon
	{
		public SpecialAbility ability;
		public string iconName;
		public UISprite icon;
	}
	
	public AbilityIcon[] abilityIcons;
	
	public event Action BuyButtonClicked;
	
	public void ActivateTypePivot(string name)
	{
		for (int i = 0; i < types.Length; i++)
		{
			types[i].pivot.SetActive(types[i].name == name);
		}
	}
	
	/// <summary>
	/// Assigns the configured sprite for every entry listed for this ability and shows the ability
	/// pivot if at least one entry matched, even one with no icon set; with no matching entry the
	/// pivot is hidden.
	/// </summary>
	private void UpdateAbilityIcon(SpecialAbility ability)
	{
		bool shownIcon = false;
		
		for (int i = 0; i < abilityIcons.Length; i++)
		{
			if (abilityIcons[i].ability == ability)
			{
				shownIcon = true;
				
				if (abilityIcons[i].icon != null)
				{
					abilityIcons[i].icon.spriteName = abilityIcons[i].iconName;
				}
			}
		}
		
		specialAbilityPivot.SetActive(shownIcon);
	}
	
	
	
	
	public void Initialize(GameMenu gameMenu)
    {
		this.gameMenu = gameMenu;
		
		scrollList.Initialize(gameMenu);
		scrollList.SelectedItemChanged += HandleScrollListSelectedItemChanged;

        boardDatabase = gameMenu.Game.Director.boardDatabase;
        director = gameMenu.Game.Director;
		
		upgradeButton.Initialize(gameMenu);
		upgradeButton.UpgradeClicked += HandleUpgradeButtonUpgradeClicked;

		upgradeButton.BuyClicked += HandleUpgradeButtonBuyClicked;
		
		UpdateSaleSticker();
	}
	
	/// <summary>
	/// Subscription is skipped while gameMenu is null, so an enable that happens before Initialize
	/// leaves the component unsubscribed until it is next enabled.
	/// </summary>
	void OnEnable()
	{
		if (gameMenu == null)
		{
			return;
		}

		gameMenu.Game.Director.GameEventManager.OnEvent += HandleOnEvent;
	}
	
	void OnDisable()
	{
		if (gameMenu == null)
		{
			return;
		}

		gameMenu.Game.Director.GameEventManager.OnEvent -= HandleOnEvent;
	}
	
	void HandleOnEvent(GameEventManager manager, GameEventType gameEvent, int amount, bool isAbsolute)
	{
		if (gameEvent != GameEventType.BuyBoard)
		{
			return;
		}

		UpdateStats();
		UpdateButton();
		
		scrollList.RefreshBoards();
	}

	void HandleScrollListSelectedItemChanged(MainMenuBoardsScrollList scrollList)
	{
		UpdateStats();
		UpdateButton();
	}
	
	void TabShown()
	{
		InvokeFocusBoard();

		int exitCode = -1;
		FiberCtrl.Pool.Run(gameMenu.Game.Director.ShowGamePushView(GamePushView.PushWindow.openBoards, (int obj) => {
			exitCode = obj;
		} ));
	}
	#region
	
	/// <summary>
	/// Clears lastBoard so the next UpdateStats reassigns Current, snapshots the current board for
	/// CheckForBoardReload, and rebuilds the list before focusing it.
	/// </summary>
	public void InvokeFocusBoard()
	{
		lastBoard = null;
		boardCharactersHaveLoaded = director.UserSettings.Boards.Current;
		scrollList.Refresh();
	
		scrollList.RefreshBoards();
		scrollList.FocusBoard(BoardToFocus == null ? director.UserSettings.Boards.Current.Definition : BoardToFocus);
		
		// UpdateStats and UpdateButton read SelectedItem without a null check, so they run only
		// when focusing produced a selection.
		if (scrollList.SelectedItem != null)
		{
			UpdateStats();
			UpdateButton();
		}
		
		BoardToFocus = null;
	}



	void TabHidden()
	{
		previewButton.SetActive(false);
		
		CheckForBoardReload();
	}
	
	/// <summary>
	/// Reloads character boards only if the current board differs from the one captured in
	/// InvokeFocusBoard, for example after browsing selected another owned board.
	/// </summary>
	public void CheckForBoardReload()
	{
		if (boardCharactersHaveLoaded != director.UserSettings.Boards.Current)
		{
			UpdateCharacterBoards();
		}
	}
	
	/// <summary>
	/// Requires a non-null SelectedItem. A selected item with no definition is treated as an ad
	/// slot: the board panel is swapped for the ad panel and the ability icon is looked up for
	/// SpecialAbility.None.
	/// </summary>
	void UpdateStats()
	{
        BoardDefinition boardDefinition = scrollList.SelectedItem.BoardDefinition;

        if (boardDefinition != null)
        {
			
			boardDisplay.SetActive(true);
			adDisplay.SetActive(false);
				
			
            nameLabel.text = boardDefinition.NameCN.ToUpper();

            Board entity = director.UserSettings.Boards.GetEntityFromDefinition(boardDefinition);

            // Levels are shown one higher than stored, so a board at level 0 displays "1"; unowned
            // boards get an empty label and a hidden level pivot.
            levelLabel.text = entity != null ? string.Format("{0}", entity.Level + 1) : string.Empty;

			levelPivot.SetActive(entity != null);
			notPuchasedPivot.SetActive(!scrollList.SelectedItem.IsPurchased);

            int boardsOfTypeCount = boardDatabase.CountBoardsOfType(boardDefinition);
			
			// A board type with more than one board in the database uses the normal layout with an
			// owned count; a type with a single board uses the special layout with its ability
			// name.
			bool isNormal = boardsOfTypeCount > 1;
			
			normalPivot.SetActive(isNormal);
			specialPivot.SetActive(!isNormal);
			
			ActivateTypePivot(boardDefinition.boardType.Name);
			
			if (isNormal)
			{
        		int count = gameMenu.Game.Director.UserSettings.Boards.CountBoardsOfType(boardDefinition);

				normalOwnedTitle.text = string.Format(Language.Get("BOARDS_OWNED"), Language.Get(boardDefinition.boardType.PluralisName.ToUpper()));
				// Owned versus total for the type, e.g. owning 2 of 4 boards of the type shows
				// "2/4".
				normalOwnedAmount.text = string.Format("{0}/{1}", count, boardsOfTypeCount);
				bonusTitle.text = string.Format(Language.Get("BOARDS_BONUS"), Language.Get(boardDefinition.boardType.PluralisName.ToUpper()));
			}
			else
			{
				bonusTitle.text = string.Format(Language.Get("BOARDS_BONUS"), Language.Get(boardDefinition.NameCN.ToUpper()));
				specialAbilityLabel.text = Language.Get(boardDefinition.ability.ToString().ToUpper());
			}
			
			float totalBoardsOfTypeOwnedValue = gameMenu.Game.Director.UserSettings.Boards.GetModifierValueOfType(gameMenu.Game, boardDefinition);
			float bonusOfThisType = gameMenu.Game.Director.boardDatabase.GetModifierTotalOfType(gameMenu.Game, boardDefinition, 24);

			// For an unowned board its level-0 modifier value is added to the owned total, so the
			// panel shows the bonus the player would have after buying it.
			if (entity == null)
			{
				totalBoardsOfTypeOwnedValue += boardDefinition.GetModifierValue(gameMenu.Game, 0);
			}

			// Rounded up, so a total of 12.3 displays as "13%".
			bonusAmountValue.text = string.Format("{0}%", Mathf.CeilToInt(totalBoardsOfTypeOwnedValue));
			bonusAmountType.text = string.Format("{0}", Language.Get(boardDefinition.boardType.ModifierType.ToString().ToUpper()).ToUpper());

			CenterLabels(bonusAmountValue, bonusAmountType);
			
			// Selecting an owned board makes it the user's current board; lastBoard keeps repeated
			// updates for the same board from reassigning it.
			if (entity != null && lastBoard != entity)
			{
				lastBoard = entity;
				gameMenu.Game.Director.UserSettings.Boards.Current = entity;
			}

			UpdateAbilityIcon(boardDefinition.ability);
        }
        else
        {
			boardDisplay.SetActive(false);
			adDisplay.SetActive(true);

			UpdateAbilityIcon(SpecialAbility.None);
        }
	}
    #endregion

	void WatchVideoButton(UIEvent e)
	{
        gameMenu.Game.Director.AdProviderManager.ShowBoardTabVideo();
	}

	void PreviewButtonClicked(UIEvent e)
	{
	}
	
	bool IsPreviewAvailableForCurrentBoard()
	{
		return false;
	}
	
	/// <summary>
	/// Returns early for ad slots. The play button appears only for owned boards, and the preview
	/// button only for unowned boards when a preview is available.
	/// </summary>
	void UpdateButton()
	{
		if (scrollList.SelectedItem.BoardDefinition == null)
		{
			return;
		}
		
		Board entity = director.UserSettings.Boards.GetEntityFromDefinition(scrollList.SelectedItem.BoardDefinition);
        BoardDefinition boardDefinition = scrollList.SelectedItem.BoardDefinition;
		
		upgradeButton.UpdateBoard(entity, boardDefinition);
		
		playButton.SetActive(entity != null);
		
		bool allowPreviewButton = IsPreviewAvailableForCurrentBoard();
		previewButton.SetActive(entity == null && allowPreviewButton);
	}
	
	/// <summary>
	/// Set while an upgrade request is pending so further upgrade clicks are ignored until the
	/// database callback runs.
	/// </summary>
	bool isUpgrading;	
	
	void HandleUpgradeButtonUpgradeClicked(MainMenuBoardsUpgradeButton obj)
	{
		if (isUpgrading)
		{
			return;
		}

		isUpgrading = true;

		Board entity = director.UserSettings.Boards.GetEntityFromDefinition(scrollList.SelectedItem.BoardDefinition);

		// The callback clears the busy flag on success and failure alike; only a success refreshes
		// the panels and logs the upgrade with the current board's name, type, class and level.
		gameMenu.Game.Director.boardDatabase.UpgradeBoard(gameMenu.Game, entity, (bool succed) =>
		{
			isUpgrading = false;

			if (succed)
			{
				UpdateStats();
				UpdateButton();

				director.Analytics.LogBoardUpgrade(
					director.UserSettings.Boards.Current.Definition.Name,
					director.UserSettings.Boards.Current.Definition.boardType.Name,
					director.UserSettings.Boards.Current.Definition.boardClass.ToString(),
					director.UserSettings.Boards.Current.Level
				);

			}
		});
	}

	bool isBuying;

	void HandleUpgradeButtonBuyClicked(MainMenuBoardsUpgradeButton obj)
	{
		if (isBuying)
		{
			return;
		}

		isBuying = true;

		BoardDefinition boardDefinition = scrollList.SelectedItem.BoardDefinition;

		gameMenu.Game.Director.boardDatabase.BuyBoard(gameMenu.Game, boardDefinition, (bool succed) =>
		{
			isBuying = false;

			if (succed)
			{
				UpdateButton();
				UpdateCharacterBoards();
				
				// Runs before FocusBoard and the analytics call: with the bought board now owned
				// and different from lastBoard, UpdateStats makes it the current board, which both
				// of those read.
				UpdateStats();
				scrollList.RefreshBoards();
				scrollList.FocusBoard(director.UserSettings.Boards.Current.Definition);
				

				director.Analytics.LogBoardPurchased(
					director.UserSettings.Boards.Current.Definition.Name,
					director.UserSettings.Boards.Current.Definition.boardType.Name,
					director.UserSettings.Boards.Current.Definition.boardClass.ToString()
				);
			}
		});
	}
	
	void UpdateCharacterBoards()
	{
		GameStateMainMenu state = gameMenu.Game.GetGameState<GameStateMainMenu>(Game.State.MainMenu);
		state.UpdateCharacterBoards();
	}

	/// <summary>
	/// Shows the sale sticker when any board the user does not own has in-app product info, matched
	/// by its partial identifier, marked on sale; with no configuration loaded it is hidden.
	/// </summary>
	public void UpdateSaleSticker()
	{
		Configuration configuration = gameMenu.Game.Director.ConfigurationManager.Config;
		
		if (configuration == null)
		{
			saleSticker.gameObject.SetActive(false);
			return;
		}
		
		List<BoardDefinition> boards = gameMenu.Game.Director.boardDatabase.entities;
		
		bool isAnyBoardOnSale = false;
		
		for (int i = 0; i < boards.Count; i++)
		{
			if (gameMenu.Game.Director.UserSettings.Boards.GetEntityFromDefinition(boards[i]) != null)
			{
				// Skip boards already owned
				continue;
			}
			
			InAppProductTactileInfo tactileInfo = configuration.FindInAppProductInfoFromPartialId(boards[i].PartialIAPIdentifier);
			
			if (tactileInfo != null)
			{
				if (tactileInfo.OnSale != null)
				{
					isAnyBoardOnSale = true;
					break;
				}
			}
		}
		
		saleSticker.gameObject.SetActive(isAnyBoardOnSale);
	}

	private Board lastBoard;

	/// <summary>
	/// Places two labels side by side around x = 0 using each other's printed width. Widths are
	/// scaled by localScale.x, the second is capped at its line width, and both get 0.05 padding;
	/// e.g. scaled widths 0.3 and 0.5 become 0.35 and 0.55, putting label1 at x = -0.275 and label2
	/// at x = 0.175.
	/// </summary>
	void CenterLabels(UILabel label1, UILabel label2)
	{
		Vector2 size1 = label1.font.CalculatePrintedSize(label1.text, label1.supportEncoding);
		size1 = size1 * label1.transform.localScale.x;
		
		Vector2 size2 = label2.font.CalculatePrintedSize(label2.text, label2.supportEncoding);
		size2.x = Mathf.Min(size2.x, label2.lineWidth);
		size2 = size2 * label2.transform.localScale.x;		
		
		size1.x += 0.05f;
		size2.x += 0.05f;
		
		Vector3 pos1 = label1.transform.localPosition;
		Vector3 pos2 = label2.transform.localPosition;
		
		pos1.x = -size2.x / 2;
		pos2.x = size1.x / 2;
		
		label1.transform.localPosition = pos1;
		label2.transform.localPosition = pos2;
	}
}
