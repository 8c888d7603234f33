/*
 * Offers a starter pack bundle for purchase. Initialize looks up the collection shop item and sets
 * the price label. Show closes the view at once when there is no item or no collection; otherwise
 * it refreshes each item label and loads each texture from Resources. Buying runs the purchase in
 * a pooled fiber and hides the view on success; while a purchase is pending, buy and cancel clicks
 * are ignored. Hide marks the view finished and unloads the textures Show loaded.
 */
using System;
using Fibers;
using UnityEngine;

public class StarterPackView : View, IGameView
{
    [Serializable]
    public class TextLabel
    {
        public UILabel text;
        public UILabel amount;
        public ShopItemType type;

        /// <summary>
        /// Shows the label pair only when the item's collection holds an entry of this label's
        /// type, and fills in that entry's formatted amount; the first match wins.
        /// </summary>
        public void Refresh(ShopItem item)
        {
            // A null collection leaves the labels as they were.
            if (item.Collection == null)
                return;
            for (int i = 0; i < item.Collection.Count; ++i)
            {
                if (item.Collection[i].Type == type)
                {
                    text.gameObject.SetActive(true);
                    amount.gameObject.SetActive(true);

                    amount.text = Language.FormatNumber(item.Collection[i].Amount);
                    return;
                }
            }
            // With no matching entry, both labels are hidden.
            text.gameObject.SetActive(false);
            amount.gameObject.SetActive(false);
        }
    }

    [Serializable]
    public class TextureToLoad
    {
        public string TextureFileName;
        public TextureQuad quad;
    }

    public TextLabel[] textLabels;
    public TextureToLoad[] texturesToLoad;
    public UILabel iapPriceLabel;

    private GameMenu gameMenu;
    private ShopItem shopItem;
    private bool exit;
    private bool isBuying;

    public void Initialize(GameMenu gameMenu)
    {
        this.gameMenu = gameMenu;

        shopItem = gameMenu.Game.Director.ConfigurationManager.Config.FindShopItem(ShopItemType.Collection, -1);

        // The price is only filled in when the item was found.
        if (shopItem != null) iapPriceLabel.text = shopItem.GetFormattedPrice(gameMenu.Game.Director.InAppPurchaseManager, gameMenu.Game);
    }

    public bool Finished
    {
        get
        {
            return exit;
        }
    }

    private void BuyClicked(UIEvent e)
    {
        if (isBuying)
            return;
        isBuying = true;

        // The callback clears isBuying whether the purchase succeeded or failed, so a failed
        // attempt can be retried.
        FiberCtrl.Pool.Run(shopItem.Purchase(gameMenu.Game, (bool succes) =>
            {
                if (succes)
                {
                    Hide();
                }
                isBuying = false;
            }), false);
    }

    private void CancelClicked(UIEvent e)
    {
        if (isBuying)
            return;
        Hide();
    }

    public void Show()
    {
        isBuying = false;
        // Setting exit here makes Finished true at once, so the caller closes the view without it
        // being filled.
        if (shopItem == null || shopItem.Collection == null)
        {
            exit = true;
            return;
        }
        exit = false;

        for (int i = 0; i < textLabels.Length; ++i)
        {
            textLabels[i].Refresh(shopItem);
        }

        for (int i = 0; i < texturesToLoad.Length; ++i)
        {
            texturesToLoad[i].quad.SetTexture(Resources.Load<Texture2D>(texturesToLoad[i].TextureFileName));
        }
    }

    private void Hide()
    {
        exit = true;

        for (int i = 0; i < texturesToLoad.Length; ++i)
        {
            // Each texture is unloaded and its quad cleared, undoing the Resources.Load done in
            // Show.
            Resources.UnloadAsset(texturesToLoad[i].quad.Texture);
            texturesToLoad[i].quad.SetTexture(null);
        }
    }
}
