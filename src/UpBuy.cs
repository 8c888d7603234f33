/*
 * Builds the shop row of offers from the configuration's shop items. Refresh, called every
 * LateUpdate, creates the items once while none exist; after that, purchases, new boards with
 * store identifiers and a new day rebuild them through CreateItems, at once when the object is
 * active or deferred to the next TabShown otherwise. CreateItems filters out offers that are
 * hidden, already owned or not due today, and uses DiamondBoard entries as separators to pick
 * which group of offers this row shows. Clicks run the shop item's purchase on the fiber pool and
 * then refresh the matching view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UpBuy : MonoBehaviour
{
    private Game game;

    public GameObject itemPrefab;
    
    public UIScrollableHorizontalPanelBase scrollPanel;

    private List<MainMenuShopItem> items;

    /// <summary>
    /// Set when a rebuild is requested while the object is inactive; TabShown consumes it.
    /// </summary>
    private bool createItemsOnTabShown;

    /// <summary>
    /// Day id at the last TabShown, compared to rebuild items and reset free gear boxes when the
    /// day changes.
    /// </summary>
    private int lastShownDay;

    /// <summary>
    /// Chooses which DiamondBoard-separated group of shop items this row shows; see CreateItems.
    /// </summary>
    public int showCount;

    public UILabel desLabel;

    bool isBuying = false;


    /// <summary>
    /// Subscribes to the static shop purchase event and to board creation so the offer list can be
    /// rebuilt when ownership changes.
    /// </summary>
    public void Initialize(Game g)
    {
        game = g;
        createItemsOnTabShown = false;
        ShopItem.ShopItemTypePurchased += HandleShopItemTypePurchased;
        createItemsOnTabShown = false;
        game.Director.UserSettings.Boards.OnEntityCreated += HandleOnEntityCreated;
    }

    void LateUpdate()
    {
        Refresh();
    }

    void ClearItems()
    {
        if (items == null)
        {
            return;
        }

        for (int i = 0; i < items.Count; i++)
        {
            Destroy(items[i].gameObject);
        }

        items.Clear();
    }

    /// <summary>
    /// Creates items only while none exist; since LateUpdate calls this every frame, an empty shop
    /// list, which leaves items null, is retried every frame.
    /// </summary>
    void Refresh()
    {
        if (items != null)
        {
            return;
        }

        CreateItems();
    }
    #region 创建 按钮
    void CreateItems()
    {
        scrollPanel.ScrollRoot.localScale = Vector3.one;
        itemPrefab.SetActive(true);
        CreateItems(itemPrefab, scrollPanel.ScrollRoot, game.Director.ConfigurationManager.Config.ShopItems);
        itemPrefab.SetActive(false);
    
    }
    /// <summary>
    /// Ignores the event argument and inspects ShopItem.LastShopItemPurchased; only the listed
    /// types, whose visibility CreateItems ties to purchases and user state, trigger a rebuild.
    /// </summary>
    void HandleShopItemTypePurchased(ShopItemType obj)
    {
        ShopItem item = ShopItem.LastShopItemPurchased;

        if (item == null)
        {
            return;
        }

        if (item.Type == ShopItemType.FacebookLike ||
            item.Type == ShopItemType.TwitterFollow ||
            item.Type == ShopItemType.WatchAd ||
            item.Type == ShopItemType.Collection ||
            item.Type == ShopItemType.RemoveAds ||
            item.Type == ShopItemType.LimitedRole ||
            item.Type == ShopItemType.LimitSkateboard ||
            item.Type == ShopItemType.DoubleGold)
        {
            TryUpdateItems();
        }

    }
    void HandleFacebookLogin()
    {
        if (scrollPanel.ScrollRoot == null)
        {
            return;
        }

        TryUpdateItems();
    }
    /// <summary>
    /// Only a board whose definition has a store identifier triggers a rebuild, since CreateItems
    /// hides offers for owned boards by that identifier.
    /// </summary>
    void HandleOnEntityCreated(EntityManager<BoardDefinition, Board> boardManager, Board board)
    {
        if (board == null)
        {
            return;
        }

        if (board.Definition == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(board.Definition.PartialIAPIdentifier))
        {
            return;
        }

        TryUpdateItems();
    }
    /// <summary>
    /// An empty list returns before clearing, keeping any existing items. DiamondBoard entries are
    /// never shown; they count up in tops and split the rest into groups. For X, DB, Y, DB, Z, DB,
    /// W the other items see tops 0, 1, 2 and 3, so showCount 1 shows only Z and showCount 2 shows
    /// Y and W.
    /// </summary>
    void CreateItems(GameObject prefab, Transform parent, List<ShopItem> shopItems)
    {
        if (shopItems.Count == 0)
        {
            return;
        }

        ClearItems();
        items = new List<MainMenuShopItem>();

        int tops = 0;
        int collecion = 0;
        for (int i = 0; i < shopItems.Count; i++)
        {
            ShopItem shopItem = shopItems[i];

            if (shopItem.Type == ShopItemType.FacebookLogin && game.Director.FacebookClient.IsSessionValid)
            {
                continue;
            }
            if (shopItem.Type == ShopItemType.Headstart)
            {
                continue;
            }
            if (shopItem.Type == ShopItemType.FinalBlast)
            {
                continue;
            }

            if (shopItem.Type == ShopItemType.Shield)
            {
                continue;
            }

            if (shopItem.Type == ShopItemType.Skateboard)
            {
                continue;
            }
            if (shopItem.Type == ShopItemType.LimitedRole)
            {
                continue;
            }

            if (shopItem.Type == ShopItemType.LimitSkateboard)
            {
                continue;
            }

            if (shopItem.Type == ShopItemType.FacebookLike && game.Director.UserSettings.LikedOnFacebook)
            {
                continue;
            }
            if (shopItem.Type == ShopItemType.TwitterFollow && game.Director.UserSettings.FollowedOnTwitter)
            {
                continue;
            }

            if (shopItem.Type == ShopItemType.Collection || shopItem.Type == ShopItemType.DoubleGold
                || shopItem.Type == ShopItemType.LimitedRole || shopItem.Type == ShopItemType.LimitSkateboard)
            {
                // One-time offers of these types disappear once the purchase records hold their
                // full store identifier.
                collecion++;
                // Check if already purchased
                if (!string.IsNullOrEmpty(shopItem.FullIAPIdentifier) && game.Director.UserSettings.purchaseRecords.getRecordCount(shopItem.FullIAPIdentifier) > 0)
               {
                    continue;
                }
            }

            
            if (shopItem.Type == ShopItemType.WatchAd)
            {
                // The daily video offer shows only on a day id later than the last day a video was
                // seen.
                int id = DateHelper.GetDayID();
                if (id <= game.Director.UserSettings.DailyVideoLastSeenDay)
                {
                    continue;
                }
            }

            if (shopItem.Type == ShopItemType.RemoveAds && game.Director.UserSettings.PayingUser)
            {
                continue;
            }

            // Offers tied to a board are hidden once the user owns that board.
            if (!string.IsNullOrEmpty(shopItem.PartialIAPIdentifier))
            {
                BoardDefinition board = game.Director.boardDatabase.FindBoardDefinitionWithPartialInAppId(shopItem.PartialIAPIdentifier);

                if (game.Director.UserSettings.Boards.GetEntityFromDefinition(board) != null)
                {
                    continue;
                }
            }
            if (shopItem.Title == "FORCE_FIELD_TIMES")
            {
                continue;
            }

            if( shopItem.Type == ShopItemType.DiamondBoard)
            {
                tops++;
            }
            else
            {
                if (showCount == 1 && tops == 2)
                {
                    items.Add(CreateItem(prefab, parent, shopItem));
                }
                else if (showCount == 2)
                {
                if (tops == 3 || tops == 1)
                 {
                    items.Add(CreateItem(prefab, parent, shopItem));
                    }
                }
            }
        }
        // Reversed here and laid out from the end in UpdateScrollArea, so the offers appear left
        // to right in configuration order.
        items.Reverse();
        UpdateScrollArea(true);
    }

    MainMenuShopItem CreateItem(GameObject prefab, Transform parent, ShopItem shopItem)
    {
        GameObject newObject = (GameObject)Instantiate(prefab);
        Collider[] collider = newObject.GetComponentsInChildren<Collider>(true);

        foreach (Collider c in collider)
        {
            c.enabled = true;
        }

        newObject.transform.parent = parent;
        newObject.transform.localScale = Vector3.one;

        MainMenuShopItem item = newObject.GetComponent<MainMenuShopItem>();
        item.Initialize(shopItem, game.Director.InAppPurchaseManager);
        item.UpdateUI(game);
        if (item.button != null)
        {
            item.button.receiver = gameObject;
            item.button.methodName = "Clicked";
            item.button.payload = item;
        }

        item.OnExpandClicked += HandleItemOnExpandClicked;
        return item;
    }

    /// <summary>
    /// Keeps at most one item expanded: when an item opens, the sound plays and every other item is
    /// collapsed; a collapse does nothing here.
    /// </summary>
    void HandleItemOnExpandClicked(MainMenuShopItem obj)
    {
        if (!obj.Expanded)
        {
            return;
        }

        game.Director.Sounds.openShopItem.Play();

        for (int i = 0; i < items.Count; i++)
        {
            MainMenuShopItem item = items[i];
            item.Expanded = (item == obj);
        }
    }

    void UpdateScrollArea(bool focusLeft = false)
    {
        Vector2 totalSize = new Vector2(0f, 0f);

        for (int i = 0; i < items.Count; i++)
        {
            MainMenuShopItem item = items[i];

            totalSize.y = Mathf.Max(totalSize.y, item.container.size.y);
            totalSize.x += item.container.size.x;
        }

        Vector3 pivotPoint = new Vector3(0f, totalSize.y * 0.5f, 0f);

        // Iterates backwards, so the last list item sits at x = 0 and the first at the far right;
        // with widths 100 and 120 for items 0 and 1, item 1 is centred at 60 and item 0 at 170.
        for (int i = items.Count - 1; i >= 0; i--)
        {
            MainMenuShopItem item = items[i];

            item.transform.localPosition = pivotPoint + new Vector3(item.container.size.x * 0.5f, 0f, 0f);

            pivotPoint += new Vector3(item.container.size.x, 0f, 0f);
        }

        scrollPanel.SetTotalContentSize(totalSize.x, totalSize.y);

        if (focusLeft)
        {
            scrollPanel.SetScroll(new Vector2(totalSize.x - scrollPanel.size.x, 0f));
        }
    }

    /// <summary>
    /// Rebuilds immediately when the object is active; otherwise defers the rebuild to the next
    /// TabShown.
    /// </summary>
    public void TryUpdateItems()
    {
        if (gameObject.activeSelf)
        {
            CreateItems();
        }
        else
        {
            createItemsOnTabShown = true;
        }
    }
    #endregion
    public void toTabShown()
    {
        TabShown();
    }
    /// <summary>
    /// A pending rebuild or a changed day id rebuilds the items; a later day also resets the free
    /// gear box count using the VIP flag. On the first show, with no items yet, it only records the
    /// day and has the free gear boxes check the date. Refresh then creates items if still missing,
    /// and every item's UI is updated.
    /// </summary>
    void TabShown()
    {
        bool clear = createItemsOnTabShown;
        createItemsOnTabShown = false;

        if (items != null)
        {
            int newid = DateHelper.GetDayID();
            if (newid != lastShownDay)
            {
                if (newid > lastShownDay)
                {
                    game.Director.UserSettings.FreeGearBoxeS.ResetFreeGearBoxNum(game.Director.UserSettings.vip.EnableVip);
                }

                lastShownDay = newid;
                clear = true;
            }
        }
        else
        {
            lastShownDay = DateHelper.GetDayID();

            game.Director.UserSettings.FreeGearBoxeS.CheckDate(game.Director.UserSettings.vip.EnableVip);
        }

        if (clear)
        {
            CreateItems();
        }

        Refresh();

        for (int i = 0; i < items.Count; i++)
        {
            items[i].UpdateUI(game);
        }
        desLabel.text = "各种超值宝箱、道具应有尽有！";
    }

    void Clicked(UIEvent e)
    {
        MainMenuShopItem item = (MainMenuShopItem)e.payload;
        FiberCtrl.Pool.Run(Purchase(item.shopItem));
    }

    /// <summary>
    /// Waits for the shop item's purchase to finish, then refreshes the view that shows an equal
    /// shop item, if there is one.
    /// </summary>
    IEnumerator Purchase(ShopItem shopItem)
    {
        isBuying = true;

        yield return shopItem.Purchase(game);

        MainMenuShopItem item = GetMainMenuShopItemFromType(shopItem);

        if (item != null)
        {
            item.UpdateUI(game);
        }

        isBuying = false;
    }

    /// <summary>
    /// Returns the first item whose shop item ConsideredEqual reports as equal, or null.
    /// </summary>
    MainMenuShopItem GetMainMenuShopItemFromType(ShopItem shopItem)
    {
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].shopItem.ConsideredEqual(shopItem))
            {
                return items[i];
            }
        }

        return null;
    }
    #region 刷新按钮状态
    /// <summary>
    /// Refreshes only the first item of the given type; does nothing before items exist.
    /// </summary>
    public void UpdateShopItem(ShopItemType type)
    {
        if (items == null)
        {
            return;
        }

        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].shopItem.Type == type)
            {
                items[i].UpdateUI(game);
                break;
            }
        }
    }
    #endregion
}
