/*
 * Runs a shop screen that lays out coin and bucks offers in two evenly spaced rows and starts
 * purchases as fibers on the shared pool. Initialize must run first. It stores the game menu that
 * every property and click handler reaches through, and it builds the item list that OnEnter
 * refreshes against the in-app purchase manager each time the view opens. UI buttons call handlers
 * by method name, and every offer button calls Clicked with its own item as payload. Finished
 * reports whether the close button was pressed since the last OnEnter.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public class BuyCurrencyView : View, IGameView {
    public GameObject itemCoinsPrefab;
    public GameObject itemBucksPrefab;
    
    public GameObject coinsRoot;
    public GameObject bucksRoot;
    
    public MainMenuTabs tabs;
    
    public GameObject cheatCoins;
    public GameObject cheatBucks;
    
    public GameObject ufoBoughtPivot;
    public GameObject ufoNotBoughtPivot;
    
    public Transform restorePurchasesButton;
    
    public BuyBoardItem[] boardItems;
    public UILabel bucksDescription;
    
    public UILabel[] descriptions;
    
    /// <summary>
    /// Holds the coin items followed by the bucks items, in the order CreateItems was called. It
    /// stays null until Initialize builds it, which is why OnEnter checks it before refreshing.
    /// </summary>
    List<BuyCurrencyItem> currencyItems;
    
    /// <summary>
    /// Set by the close button, cleared on each OnEnter, and read through Finished.
    /// </summary>
    bool exit;
    GameMenu gameMenu;
    
    ShopItem ufoBoardShopItem;
    
	/// <summary>
	/// True only while a Purchase fiber is waiting on the shop item's own purchase routine.
	/// </summary>
	bool isBuying;
	/// <summary>
	/// Blocks a second remove-ads purchase while one is in flight. The purchase callback clears it
	/// whatever the outcome.
	/// </summary>
	bool isRemoveAdsClicked;
	
    /// <summary>
    /// Runs each time the view opens. It resets the exit flag, reloads the localized bucks text,
    /// refreshes item and board state, and subscribes to purchase notifications.
    /// </summary>
    protected override void OnEnter() {
        this.exit = false;
		
		bucksDescription.text = Language.Get("SHOP_BUCK_EXPLAIN");
		
        // The list is null only when Initialize has not yet run.
        if(currencyItems != null) {
            for(int q= 0; q < currencyItems.Count; q++) {
                currencyItems[q].UpdateUI(IAPManager);
            }
        }
        
        ShopItem.ShopItemTypePurchased += HandleShopItemPurchased;

		Configuration config = gameMenu.Game.Director.ConfigurationManager.Config;
        
        UpdateBoardItems();
        
        restorePurchasesButton.gameObject.SetActive(false);
        
        // Each description label is moved to a fixed local x of -0.55 and given a line width of
        // 2.5. Its y and z are kept.
        for(int q=0; q<descriptions.Length; q++){
            Vector3 p = descriptions[q].transform.localPosition;
            p.x = -0.55f;
            descriptions[q].transform.localPosition = p;
            descriptions[q].lineWidth = 2.5f;
        }
    }
    /// <summary>
    /// Both properties go through gameMenu, so they throw until Initialize has stored it.
    /// </summary>
    ConfigurationManager ConfigManager {
        get {
            return gameMenu.Game.Director.ConfigurationManager;
        }
    }
    
    InAppPurchaseManager IAPManager {
        get {
            return gameMenu.Game.Director.InAppPurchaseManager;
        }
    }
    
    /// <summary>
    /// Builds all items and board items and sets up the tab pages. It must run before OnEnter or
    /// any click handler, since they all read gameMenu.
    /// </summary>
    public void Initialize(GameMenu gameMenu) {
        this.gameMenu = gameMenu;
        
        // Coins are built first, so currencyItems lists coin items before bucks items.
        CreateItems(itemCoinsPrefab, coinsRoot, ConfigManager.Config.ShopCoins);
        CreateItems(itemBucksPrefab, bucksRoot, ConfigManager.Config.ShopBucks);
        
        
        cheatCoins.SetActive(false);
        cheatBucks.SetActive(false);
        
        // Board items receive the menu before UpdateBoardItems asks them to refresh.
        foreach(BuyBoardItem boardItem in boardItems){
            boardItem.Initialize(gameMenu);
        }
        
		UpdateBoardItems();
        
        tabs.InitializePages(gameMenu.Game);
        
        ShopItem shopItem = gameMenu.Game.Director.ConfigurationManager.Config.FindShopItem(ShopItemType.RemoveAds, -1);
        if(shopItem != null) {
            InAppProductTactileInfo info = gameMenu.Game.Director.ConfigurationManager.Config.FindInAppProductInfoFromPartialId(shopItem.PartialIAPIdentifier);
            if(info != null) {
            }
        }
    }
    
    /// <summary>
    /// Refreshes every board item and then the remove-ads button. It is called from both Initialize
    /// and OnEnter.
    /// </summary>
    void UpdateBoardItems() {
        foreach(BuyBoardItem boardItem in boardItems){
            boardItem.UpdateItem();
        }
        
        UpdateRemoveAdsButton();
    }
    
    void UpdateRemoveAdsButton() {
    }
    
    /// <summary>
    /// A fade in registers the view with the controller input manager once it is visible. A fade
    /// out asks the ad provider manager for its store-closed video.
    /// </summary>
    protected override void OnFadeDone(IViewFadeDirection direction) {
        if(direction == IViewFadeDirection.In) {
            ControllerInputManager.Instance.NewViewEvent(this);
        }
        
        if(direction == IViewFadeDirection.Out) {
            gameMenu.Game.Director.AdProviderManager.ShowStoreClosedVideo();
        }
    }
    
    public void ShowLivesTab() {
        tabs.SelectedTab = 0;
    }
    
    void CloseButtonClicked(UIEvent e) {
        exit = true;
    }
    
    public bool Finished {
        get {
            return exit;
        }
    }
    
    /// <summary>
    /// Instantiates one item per shop entry under parent and spaces the items evenly on x, centred
    /// on the parent's origin. The step is the summed container width divided by the item count, so
    /// each item sits at the centre of an equal slot. For example, three items of width 2 give a
    /// total of 6. The start is -3 and the step is 2, so the items land at -2, 0 and 2.
    /// </summary>
    void CreateItems(GameObject prefab, GameObject parent, List<ShopItem> items) {
        List<BuyCurrencyItem> currencyItems = new List<BuyCurrencyItem>();
        foreach(ShopItem item in items) {
            currencyItems.Add(CreateItem(prefab, parent, item));
        }
        
        Vector2 totalSize = new Vector2(0f, 0f);
        foreach(BuyCurrencyItem currencyItem in currencyItems) {
            // Heights are summed as well, but only x is used.
            totalSize += currencyItem.container.size;
        }
        
        Vector3 next = new Vector3(-totalSize.x * 0.5f, 0f, 0f);
        Vector3 step = new Vector3(totalSize.x / currencyItems.Count, 0f, 0f);
        
        // This half-step offset puts the first item's centre, not its edge, inside the left end.
        next += step * 0.5f;
        
        foreach(BuyCurrencyItem currencyItem in currencyItems) {
            currencyItem.transform.localPosition = next;
            next += step;
        }
        
        // Items are appended to the view-wide list, so the second call keeps the first call's
        // items.
        if(this.currencyItems == null) {
            this.currencyItems = new List<BuyCurrencyItem>();
        }
        this.currencyItems.AddRange(currencyItems);
        
        HandleShopItemPurchased();
    }
    
    
    
    void HandleShopItemPurchased(ShopItemType type = ShopItemType.FacebookLike) {
    }
    
    /// <summary>
    /// Clones the prefab, parents it, and wires its button to call this view's Clicked with the
    /// item as payload. The prefab must carry a BuyCurrencyItem component that has a button.
    /// </summary>
    BuyCurrencyItem CreateItem(GameObject prefab, GameObject parent, ShopItem shopItem) {
        GameObject go = (GameObject)GameObject.Instantiate(prefab);
        // Assigning transform.parent keeps the clone's world position, and CreateItems then sets
        // localPosition.
        go.transform.parent = parent.transform;
        
        BuyCurrencyItem item = go.GetComponent<BuyCurrencyItem>();
        
        item.Initialize(shopItem);
        item.button.receiver = this.gameObject;
        item.button.methodName = "Clicked";
        item.button.payload = item;
        
        return item;
    }
    
    void WatchAdClicked(UIEvent e) {

    }
    
    /// <summary>
    /// Runs the restore as a fiber. Only a successful result shows a message box; a failure shows
    /// nothing from here.
    /// </summary>
    void RestorePurchaseClicked(UIEvent e) {
        FiberCtrl.Pool.Run(IAPHelper.RestoreAppPurchases(gameMenu.Game.Director, (bool succeed) => {
            if(succeed) {
                gameMenu.OverlayViews.PushView<MessageBoxView>()
                        .ShowMessage(Language.Get("RESTORE_SUCCESSFUL"), Language.Get("OK_BTN"), null);
            }
        }));
    }
    
    /// <summary>
    /// Returns the first item that has a non-empty partial IAP identifier. It returns null when the
    /// list is empty or no item has one.
    /// </summary>
    ShopItem FindUfoBoard(List<ShopItem> items) {
        for(int q=0; q<items.Count; q++) {
            ShopItem item = items[q];
            if(!string.IsNullOrEmpty(item.PartialIAPIdentifier)) {
                return item;
            }
        }
        
        return null;
    }
    
    /// <summary>
    /// Looks up the configured Facebook-like item and starts its purchase fiber. It returns quietly
    /// when the configuration has no such item.
    /// </summary>
    void LikeClicked(UIEvent e) {
        Configuration config = gameMenu.Game.Director.ConfigurationManager.Config;
        ShopItem item = config.FindShopItem(ShopItemType.FacebookLike, -1);
        if(item == null) {
            return;
        }
       
        FiberCtrl.Pool.Run(item.Purchase(gameMenu.Game));
        
        // This runs as soon as Run returns, which need not be when the purchase finishes.
        HandleShopItemPurchased();
    }
    
    /// <summary>
    /// Same flow as LikeClicked, but for the Twitter-follow item.
    /// </summary>
    void FollowClicked(UIEvent e) {
        Configuration config = gameMenu.Game.Director.ConfigurationManager.Config;
        ShopItem item = config.FindShopItem(ShopItemType.TwitterFollow, -1);
        if(item == null) {
            return;
        }
        
        FiberCtrl.Pool.Run(item.Purchase(gameMenu.Game));
        
        HandleShopItemPurchased();
    }
    
    /// <summary>
    /// CreateItem names this handler, and the payload is the BuyCurrencyItem whose button was
    /// pressed.
    /// </summary>
    void Clicked(UIEvent e) {
        BuyCurrencyItem item = (BuyCurrencyItem)e.payload;
        FiberCtrl.Pool.Run(Purchase(item));
    }

    /// <summary>
    /// Yields to the shop item's purchase routine inside this fiber, so isBuying stays true until
    /// that routine ends.
    /// </summary>
    IEnumerator Purchase(BuyCurrencyItem item) {
        isBuying = true;
        yield return item.shopItem.Purchase(gameMenu.Game);
        isBuying = false;
    }
    
    /// <summary>
    /// The item lookup runs before the in-flight check, so a missing item returns without touching
    /// the flag. The callback clears the flag for both outcomes, which allows a retry after a
    /// failure. Only a success refreshes the button.
    /// </summary>
    void RemoveAdsButtonClicked(UIEvent e) {
        ShopItem shopItem = gameMenu.Game.Director.ConfigurationManager.Config.FindShopItem(ShopItemType.RemoveAds, -1);
        if(shopItem == null) {
            return;
        }
    
        if(isRemoveAdsClicked) {
            return;
        }
        
        isRemoveAdsClicked = true;
        
        FiberCtrl.Pool.Run(shopItem.Purchase(gameMenu.Game, (bool succes) => {
            isRemoveAdsClicked = false;
            
            if(succes) {
                UpdateRemoveAdsButton();
            }
        }));
        
    }
    
    void CheatCoinsClicked(UIEvent e) {
    }
    
    void CheatBucksClicked(UIEvent e) {
    }
    
}
