/*
 * Updates the outfits button for a character. Its badge shows when new outfits are available, and
 * the badge state is reported through BadgeChanged. Its sale sticker shows when a priced outfit
 * that the character cannot equip is on sale.
 */
using System;
using UnityEngine;

public class MainMenuOutfitsButton : MonoBehaviour
{

    public GameObject badge;

    public GameObject saleSticker;

    public event Action<bool> BadgeChanged;

    public void UpdateUI(Game game, Character character, CharacterDefinition characterDefinition)
    {
        this.CheckForNewOutfits(game, character);
        this.UpdateSaleSticker(game, character, characterDefinition);
    }

    private void CheckForNewOutfits(Game game, Character character)
    {
        if (character == null)
        {
            this.badge.SetActive(false);
        }
        else
        {
            this.badge.SetActive(character.IsNewOutfitsAvailable(game.Director.rankDatabase));
        }

        if (this.BadgeChanged != null)
        {
            // BadgeChanged is raised on every call, even when the badge state did not change.
            this.BadgeChanged(this.badge.activeSelf);
        }
    }

    private void UpdateSaleSticker(Game game, Character character, CharacterDefinition characterDefinition)
    {
        bool showSaleSticker = false;

        // A null definition leaves the sticker hidden.
        if (characterDefinition != null)
        for (int i = 0; i < characterDefinition.Outfits.Count; i++)
        {
            PriceDefinition priceDefinition = characterDefinition.Outfits[i].Price;
            if (priceDefinition == null)
                continue;

            // Outfits the character can already equip are skipped, so their sales never show the
            // sticker; with no character, none are skipped.
            if (character != null && characterDefinition.Outfits[i].CanBeEquipped(character, game.Director.rankDatabase))
                continue;

            if (priceDefinition.IsOnSale)
            {
                showSaleSticker = true;
                break;
            }
        }

        this.saleSticker.SetActive(showSaleSticker);
    }
}
