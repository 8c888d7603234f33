/*
 * Drives one shop row. It fills labels, icons, price and reward widgets from a ShopItem, and it
 * animates the row between a collapsed and an expanded height. Initialize must run before
 * UpdateUI, which stores the Game that is needed later when a purchase of the same item type is
 * announced. The row listens for those announcements only while it is enabled. Expansion runs on a
 * fiber, stepped manually in Update, that tweens the container height and cross-fades two widget
 * groups.
 */
using UnityEngine;
using System;
using System.Collections;
using TactileModules.TactileAnalytics;
using Fibers;

public class MainMenuShopItem : MonoBehaviour
{
#region Inspector
    public UIButtonSimple button;
    public UISprite icon;
    public UILabel title;
    public UILabel subTitle;
    public UILabel price;
    public UILabel inAppPrice;
    public UILabel description;
    public UILabel rewardLabelCoins;
    public UILabel rewardLabelBucks;
    public GameObject arrow;
    public SlotProgressBar slotBar;
    public SlotProgressBar slotBar2;
    public ShopItem shopItem;
    public UISprite currencySoft;
    public UISprite currencyHard;
    public UIContainer container;
    public UIWidget[] openWidgets;
    public UIWidget[] closedWidgets;
    public float expandedSize;
    public GameObject buyPivot;
    public GameObject loginPivot;
    public GameObject rewardCoinsPivot;
    public GameObject rewardBucksPivot;
    public GameObject linkPivot;
    public GameObject unlockPivot;
    public GameObject salePivot;
    public UILabel salePriceLabel;
    public UILabel salePercentageOffLabel;
    public UIWidget saleBackground;
    public UILabel unlockPrice;
#endregion

    /// <summary>
    /// Container height at Initialize, used as the collapsed size and as the zero point of the
    /// cross-fade.
    /// </summary>
    float unExpandedSize;

    /// <summary>
    /// Raised after the row toggles itself, so handlers see the new Expanded value.
    /// </summary>
    public event Action<MainMenuShopItem> OnExpandClicked;

    Fiber fiber;
    InAppPurchaseManager iapmanager;
    Game game;
    bool needsRefresh;
    bool expanded;

    public void Initialize (ShopItem shopItem, InAppPurchaseManager iapmanager)
    {
        this.shopItem = shopItem;
        this.iapmanager = iapmanager;
        expanded = false;

        // A collection's description lists each contained entry as its amount followed by its
        // localized text, separated by commas with none after the last.
        if(description != null) {
            if(shopItem.Type == ShopItemType.Collection && shopItem.Collection != null) {
                string desString = string.Empty;
                for(int i=0; i < shopItem.Collection.Count; i++) {
                    desString += string.Format("{0} {1}{2}", shopItem.Collection[i].Amount, Language.Get(shopItem.Collection[i].Description), (i < shopItem.Collection.Count-1 ? ", " : string.Empty));
                }
                description.text = desString;
            }
            else
                description.text = shopItem.Description != null ? Language.Get(shopItem.Description) : string.Empty;
        }

        unExpandedSize = container.size.y;
        // The fiber uses the manual bucket and is advanced only from Update, so the expand
        // animation progresses only while this component is active.
        fiber = new Fiber(FiberBucket.Manual);
        needsRefresh = true;
    }

    /// <summary>
    /// The subscription follows the enabled state, so disabled rows do not react to purchases.
    /// </summary>
    void OnEnable ()
    {
        ShopItem.ShopItemTypePurchased+=HandleShopItemShopItemTypePurchased;
    }

    void OnDisable ()
    {
        ShopItem.ShopItemTypePurchased-=HandleShopItemShopItemTypePurchased;
    }

    /// <summary>
    /// Sets every widget from scratch, so it can be called again after purchases or when the tab is
    /// shown. Dividers get only a title.
    /// </summary>
    public void UpdateUI(Game game)
    {
        this.game = game;
        if (shopItem.Type == ShopItemType.Skateboard) {
            // A skateboard's title comes from the board definition matched by its partial IAP
            // identifier, upper-cased.
            title.text = game.Director.boardDatabase.FindBoardDefinitionWithPartialInAppId(shopItem.PartialIAPIdentifier).NameCN.ToUpper();
        } else {
            title.text = Language.Get(shopItem.Title);
        }

        if (shopItem.Type == ShopItemType.Divider)
            return;

        icon.spriteName = shopItem.Icon;
        icon.MakePixelPerfect();

        // A store product for the full IAP identifier means a real-money price, so neither
        // currency icon is shown. Otherwise the hard icon shows when DiamondPrice is positive and
        // the soft icon shows when it is not.
        InAppProduct prod = game.Director.InAppPurchaseManager.GetProductForIdentifier(shopItem.FullIAPIdentifier);
        if(prod != null) {
            currencySoft.gameObject.SetActive(false);
            currencyHard.gameObject.SetActive(false);
        } else {
            currencySoft.gameObject.SetActive(shopItem.DiamondPrice <= 0);
            currencyHard.gameObject.SetActive(shopItem.DiamondPrice > 0);
        }

        subTitle.text = shopItem.GetFormattedSubtitle(game);

        // Pivots are reset to the default buy layout before the type branch enables the one it
        // needs.
        buyPivot.SetActive(true);
        loginPivot.SetActive(false);
        rewardCoinsPivot.SetActive(false);
        rewardBucksPivot.SetActive(false);
        linkPivot.SetActive(false);
        unlockPivot.SetActive(false);

        // local currency
        if(prod != null) {
            inAppPrice.text = prod.FormattedPrice;
        } else  if (shopItem.Type == ShopItemType.FacebookLike || shopItem.Type == ShopItemType.TwitterFollow || shopItem.Type == ShopItemType.WatchAd )  {
            buyPivot.SetActive(false);
            if(shopItem.CoinPrice > 0) {
                rewardCoinsPivot.SetActive(true);
                rewardLabelCoins.text = string.Format("+{0}", Language.FormatNumber(shopItem.CoinPrice));
                description.text = string.Format(Language.Get(shopItem.Description),shopItem.CoinPrice);
            } else if (shopItem.DiamondPrice > 0) {
                rewardBucksPivot.SetActive(true);
                rewardLabelBucks.text = string.Format("+{0}", Language.FormatNumber(shopItem.DiamondPrice));
                description.text = string.Format(Language.Get(shopItem.Description),shopItem.DiamondPrice);
            }
        } else if(shopItem.Type == ShopItemType.FacebookLogin) {
            buyPivot.SetActive(false);
            loginPivot.SetActive(true);
        } else if(shopItem.Type == ShopItemType.Link) {
            buyPivot.SetActive(false);
            linkPivot.SetActive(true);
        } else {    
            price.text = shopItem.GetFormattedPrice (iapmanager, game);
            inAppPrice.text = price.text;
        }

        // At level 0 the subtitle and description show instead of bars. While the level is below
        // POWERUP_LEVEL_PER_GATE, the first bar shows level minus gate times that constant. From
        // that level on, the first bar is full and the second shows the same difference, or 0
        // while the gate locks the upgrade.
        if (shopItem.Type == ShopItemType.PowerupLevelup) {
            int level = game.Director.UserSettings.Powerups.GetPowerupLevel (shopItem.PowerupType);
            subTitle.gameObject.SetActive (level == 0);
            description.gameObject.SetActive (level == 0);
            subTitle.text = shopItem.Subtitle;

            slotBar.gameObject.SetActive (level > 0);
            slotBar2.gameObject.SetActive (level >= PowerupSettingsManager.POWERUP_LEVEL_PER_GATE);

            bool isLocked = false;

            if (level > 0) {
                int powerupGate = game.Director.UserSettings.Powerups.GetUpgradeGate(shopItem.PowerupType);
                //进度条的长度是 6个一组
                slotBar.SlotCount = 6;
                isLocked = game.Director.UserSettings.Powerups.IsPowerupUpgradeLockedByGate(shopItem.PowerupType);
                if(level < PowerupSettingsManager.POWERUP_LEVEL_PER_GATE) {
                    slotBar.Progress = level - powerupGate*PowerupSettingsManager.POWERUP_LEVEL_PER_GATE;
                }
                else {
                    slotBar.Progress = 6;
                    slotBar2.SlotCount = 6;
                    slotBar2.Progress = isLocked ? 0 : level - powerupGate*PowerupSettingsManager.POWERUP_LEVEL_PER_GATE;
                }
                
                // A gate lock shows the unlock pivot with DiamondPrice as its cost, and the buy
                // pivot is hidden just below.
                if(isLocked) {
                    unlockPivot.SetActive(true);
                    unlockPrice.text = Language.FormatNumber(shopItem.DiamondPrice);
                }
            }
            buyPivot.SetActive(!isLocked && game.Director.UserSettings.Powerups.CanUpgradePowerup (shopItem.PowerupType));
        }else {
            slotBar.gameObject.SetActive (false);
            subTitle.gameObject.SetActive(true);
         }
        
        // The currency price label is used only for items priced in game currency that are not
        // free; store products and free items use the inAppPrice label instead.
        bool shouldShowCurrency = prod == null && !shopItem.IsFree(game);
        if(!shouldShowCurrency) {
            currencySoft.gameObject.SetActive(false);
            currencyHard.gameObject.SetActive(false);
        }
        inAppPrice.gameObject.SetActive(!shouldShowCurrency);
        price.gameObject.SetActive(shouldShowCurrency);
        
        // Super boxes always show the inAppPrice label, whatever their price type.
        if(shopItem.Type == ShopItemType.SuperBox) {
            if (game.Director.UserSettings.Boards.AllEntitiesCreated() == true) {
                description.text = Language.Get("GEARBOX_DESC");
            }
            
            price.gameObject.SetActive(false);
            inAppPrice.gameObject.SetActive(true);
        }

        // Runs last because the sale label copies the final inAppPrice text.
        UpdateSaleInfo();
    }

    void Update ()
    {
        if (fiber != null)
            fiber.Step();
    }
    
    void ExpandClicked (UIEvent e)
    {
        Expanded = !Expanded;
        if (OnExpandClicked != null)
            OnExpandClicked (this);
    }

    public bool Expanded {
        get {
            return expanded;
        }
        set {
            // Assigning the current value does nothing. Otherwise a 0.25 second ease-in-out tween
            // toward the expanded or collapsed height starts on the row's fiber.
            if (expanded == value) return;

            expanded = value;
            fiber.Start(Expand(expanded ? expandedSize : unExpandedSize, 0.25f, AnimationCurve.EaseInOut (0f, 0f, 1f, 1f)));
        }
    }

    /// <summary>
    /// Tweens from the current height, so a reversal midway starts from where the row is. The loop
    /// runs one more frame after time passes duration, so progress is clamped to exactly 1 and the
    /// target height is reached.
    /// </summary>
    IEnumerator Expand (float target, float duration, AnimationCurve curve)
    {
        float time = 0f;
        float source = container.size.y;

        while (true) {

            float progress = curve.Evaluate (Mathf.Clamp01 (time / duration));
            container.size = new Vector2 (container.size.x, Mathf.Lerp (source, target, progress));

            // Maps height to a 0..1 fade value. For example, collapsed 100, expanded 300 and
            // current height 200 give 0.5, so open and closed widgets both sit at half alpha.
            float alpha = (container.size.y - unExpandedSize) / (expandedSize - unExpandedSize);
            SetExpanded (Mathf.Clamp01 (alpha));

            if (time > duration)
                break;

            time += Time.deltaTime;
            yield return null;
        }
    }

    void SetExpanded (float expandedProgress)
    {
        foreach (UIWidget w in openWidgets) {
            w.alpha = expandedProgress;
        }
        foreach (UIWidget w in closedWidgets) {
            w.alpha = 1 - expandedProgress;
        }
    }

    /// <summary>
    /// True while the expand fiber has not terminated.
    /// </summary>
    public bool IsAnimating {
        get {
            return !fiber.IsTerminated;
        }
    }

    /// <summary>
    /// Ignores announcements for other item types, and any that arrive before UpdateUI has stored a
    /// Game.
    /// </summary>
    void HandleShopItemShopItemTypePurchased (ShopItemType obj)
    {
        if (shopItem == null)
            return;
        if (game == null)
            return;
        if (obj != shopItem.Type)
            return;
        UpdateUI (game);
    }

    /// <summary>
    /// The sale banner shows only when the store product carries sale info. It repeats the current
    /// inAppPrice text and the percentage off, and the background turns the sale colour, or white
    /// when there is no sale.
    /// </summary>
    void UpdateSaleInfo()
    {
        InAppProduct prod = game.Director.InAppPurchaseManager.GetProductForIdentifier(shopItem.FullIAPIdentifier);

        bool isOnSale = prod != null && prod.TactileInfo.OnSale != null;

        salePivot.SetActive(isOnSale);
        saleBackground.color = isOnSale ? ShopItem.SaleBackgroundColor : Color.white;

        if(isOnSale) {
            salePriceLabel.text = inAppPrice.text;
            salePercentageOffLabel.text = string.Format("-{0}%", prod.TactileInfo.OnSale.PercentageOff);
        }
    }
}
