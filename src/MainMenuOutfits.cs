/*
 * Shows a character's outfits in a virtualized horizontal scroll list, sorted by descending
 * MinimumRank. UpdateUI records the character and definition, looks up the next outfit's ID and
 * rebuilds the list. If the scroll root is not available yet, the rebuild waits for LateUpdate.
 * VirtualScrollList binds each row it creates to an outfit by index and hooks up the buy, equip
 * and claim handlers, then unhooks them when the row is deleted. StoreTab and CloseTab remember
 * and restore the main menu tab that was selected before this one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MainMenuOutfits : MonoBehaviour
{
    public GameObject itemPrefab;
    public UIScrollableHorizontalPanelBase scrollPanel;
    public MainMenuOutfitsButton outfitsButton;

    private Game game;
    private MainMenuOutfitItem item;
    /// <summary>
    /// The scroll root position captured when the same definition is shown again, restored after
    /// the list is rebuilt.
    /// </summary>
    private Vector2 rememberedScrollOffset;
    private VirtualScrollList virtualScrollList;
    private CharacterDefinition currentCharacterDefinition;
    private Character currentCharacter;
    private List<CharacterDefinition.Outfit> outfitsList;
    /// <summary>
    /// The ID of the outfit returned by GetNextOutfit; the matching row gets true as the fifth
    /// UpdateUI argument.
    /// </summary>
    private string nextOutfitID;
    private int lastMainMenuTab;
    private bool isNewCharacter;
    /// <summary>
    /// A definition waiting for a rebuild because the scroll root was null; LateUpdate consumes it
    /// once.
    /// </summary>
    private CharacterDefinition updateListInLateUpdate;
    private bool isBuying;

    public delegate void OutfitChangedEvent(Character character, CharacterDefinition.Outfit outfit);

    public event OutfitChangedEvent OutfitChanged;

    public void Initialize(Game game)
    {
        this.game = game;

        this.itemPrefab.SetActive(false);
        this.item = this.itemPrefab.GetComponent<MainMenuOutfitItem>();

        this.virtualScrollList = new VirtualScrollList();
        this.virtualScrollList.Initialize(this.scrollPanel, this.itemPrefab, 1);
        this.virtualScrollList.ElementCreated = new VirtualScrollList.ElementInvokeHandler(this.ItemCreated);
        this.virtualScrollList.ElementDeleted = new VirtualScrollList.ElementInvokeHandler(this.ItemDeleted);

        this.outfitsList = new List<CharacterDefinition.Outfit>();
    }

    private void ItemCreated(GameObject gameObject, int index)
    {
        // Rows outside 0..Count-1 and null outfit entries are left unbound; for example, with 3
        // outfits, index 3 returns here.
        if (index < 0)
        {
            return;
        }

        if (index >= this.outfitsList.Count)
            return;

        var outfit = this.outfitsList[index];
        if (outfit == null)
            return;

        // Passing true also reaches colliders on inactive children.
        var colliders = gameObject.GetComponentsInChildren<Collider>(true);
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = true;
        }

        var newItem = gameObject.GetComponent<MainMenuOutfitItem>();
        newItem.transform.localScale = Vector3.one;
        // Removing before adding keeps each handler subscribed exactly once when a reused row is
        // bound again; removing a handler that is absent does nothing.
        newItem.EquipClicked -= this.HandleEquipClicked;
        newItem.BuyClicked -= this.HandleBuyClicked;
        newItem.Claimed -= this.HandleClaimed;
        newItem.EquipClicked += this.HandleEquipClicked;
        newItem.BuyClicked += this.HandleBuyClicked;
        newItem.Claimed += this.HandleClaimed;
        
        // The last argument is true for odd rows: index 3 gives true and index 2 gives false.
        newItem.UpdateUI(this.game,
            this.currentCharacter,
            this.currentCharacterDefinition,
            outfit,
            ((outfit.ID == this.nextOutfitID)),
            ((index & 1) != 0)
            );
    }

    private void ItemDeleted(GameObject gameObject, int index)
    {
        var newItem = gameObject.GetComponent<MainMenuOutfitItem>();
        newItem.EquipClicked -= this.HandleEquipClicked;
        newItem.BuyClicked -= this.HandleBuyClicked;
        newItem.Claimed -= this.HandleClaimed;
    }

    public void StoreTab()
    {
        this.lastMainMenuTab = this.game.GameMenu.GetView<MainMenuView>().tabs.SelectedTab;
    }


    private void TabShown()
    {

    }

    private void TabHidden()
    {

    }

    private void LateUpdate()
    {
        if (this.updateListInLateUpdate == null)
        {
            return;
        }
        // The field is cleared before the call, so if the scroll root is still null, UpdateList
        // stores the definition again and the rebuild is retried on the next frame.
        var pending = this.updateListInLateUpdate;
        this.updateListInLateUpdate = null;
        this.UpdateList(pending);
    }

    public void UpdateUI(Character character, CharacterDefinition characterDefinition)
    {
        // Showing the same definition keeps the scroll position; a different one scrolls to the
        // top after the rebuild.
        this.isNewCharacter = !(characterDefinition == this.currentCharacterDefinition);

        if (!this.isNewCharacter)
        {
            this.rememberedScrollOffset = this.scrollPanel.ScrollRoot.localPosition;
        }

        this.currentCharacter = character;
        this.currentCharacterDefinition = characterDefinition;

        // A null character gives a null nextOutfitID.
        var nextOutfit = (character == null)
            ? null
            : character.GetNextOutfit(game.Director.rankDatabase);

        this.nextOutfitID = (nextOutfit == null) ? null : nextOutfit.ID;
        
        this.UpdateList(this.currentCharacterDefinition);
    }

    private void UpdateList(CharacterDefinition character)
    {
        this.outfitsList.Clear();
        this.outfitsList.AddRange(character.Outfits);
        // Sorts by descending MinimumRank before the count is set, so every row is bound in the
        // same order.
        outfitsList.Sort((a, b) => b.MinimumRank.CompareTo(a.MinimumRank));

        if (this.scrollPanel.ScrollRoot != null)
        {
            // The scale is reset before the count changes, so the rows are laid out at unit scale.
            this.scrollPanel.ScrollRoot.localScale = Vector3.one;

            this.virtualScrollList.Clear();
            this.virtualScrollList.SetItemsCount(this.outfitsList.Count);

            if (this.isNewCharacter)
            {
                this.virtualScrollList.ScrollToTop();
            }
            else
            {
                // The offset is restored after SetItemsCount so it applies to the rebuilt list.
                this.scrollPanel.ScrollRoot.localPosition = this.rememberedScrollOffset;
            }
        }
        else
        {
            this.updateListInLateUpdate = character;
        }

    }

    private void HandleBuyClicked(Character character, CharacterDefinition.Outfit outfit)
    {
        // Clicks are ignored while isBuying is set. The callback clears the flag; on success it
        // logs, equips and applies the outfit, saves, shows OutfitUnlockedView and refreshes the
        // rows.
        if (this.isBuying)
            return;

        this.game.Director.characterDatabase.BuyOutfit(this.game, character, outfit, (bool succed) =>
        {
            this.isBuying = false;

            if (succed)
            {
                this.game.Director.Analytics.LogCharacterSkinPurchased(character.Definition.Name, character.GetRank(game.Director.rankDatabase).rank, outfit.Name);

                character.CurrentOutfitID = outfit.ID;
                character.ApplyOutfit();
                this.game.SaveUserSettings();
                this.game.GameMenu.OverlayViews.PushView<OutfitUnlockedView>().Show(character, outfit);
                this.virtualScrollList.RefreshItems();
            }
        });

    }

    private void HandleEquipClicked(MainMenuOutfitItem obj)
    {
        // The current outfit ID is set before RefreshItems so that the refreshed rows reflect the
        // new choice; OutfitChanged is raised afterwards.
        obj.CurrentCharacter.CurrentOutfitID = obj.CurrentOutfit.ID;
        this.virtualScrollList.RefreshItems();

        if (this.OutfitChanged != null)
        {
            this.OutfitChanged(obj.CurrentCharacter, obj.CurrentOutfit);
        }
    }

    private void HandleClaimed(MainMenuOutfitItem obj)
    {
        // Claiming an outfit refreshes the outfits button's badge and sale sticker for the current
        // character.
        this.outfitsButton.UpdateUI(this.game,
            this.currentCharacter,
            this.currentCharacterDefinition
            );
    }

    void CloseClicked(UIEvent e)
    {
        // Closing is blocked while isBuying is set.
        if (this.isBuying)
            return;

        CloseTab();
    }

    public void CloseTab()
    {
        // If StoreTab was never called, lastMainMenuTab is still 0, which selects the first tab.
        this.game.GameMenu.GetView<MainMenuView>().tabs.SelectedTab = this.lastMainMenuTab;
    }
}
