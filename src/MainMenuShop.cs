/*
 * Builds and manages the main-menu shop list. It turns the configured shop items into row objects
 * under a scroll panel, skipping entries that do not apply to the player, then stacks the rows
 * vertically and sizes the scroll area. Rows are created lazily, from LateUpdate or when the tab
 * is shown, and are rebuilt after certain purchases, after a partial-IAP board is created, or when
 * the day changes. Each row button sends a "Clicked" message back here, which starts a purchase as
 * a fiber and blocks further clicks until it finishes. Expanding one row collapses the others.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TactileModules.TactileAnalytics;
using Facebook.MiniJSON;
using UnityEngine.iOS;

public class MainMenuShop : MonoBehaviour
{
    public GameObject itemPrefab;
    public GameObject itemSplitterPrefab;
    public UIScrollableHorizontalPanelBase scrollPanel;

    float startScrollpos;

    //State
    Game game;
    bool shouldSetScrollPos;
    List<MainMenuShopItem> items;
    bool createItemsOnTabShown;
    bool isBuying;
    int lastShownDay;

    public void Initialize (Game game)
    {
        this.game = game;
        // Subscribes to the static purchase event so the list can be rebuilt when a purchase
        // changes which entries are filtered out (see HandleShopItemTypePurchased).
        ShopItem.ShopItemTypePurchased += HandleShopItemTypePurchased;
        createItemsOnTabShown = false;

        //when boards aggregate partial IAP wires up we can update available items here
        game.Director.UserSettings.Boards.OnEntityCreated += HandleOnEntityCreated;
    }

    /// <summary>
    /// Rebuilds only when the new board comes from a partial IAP, because such items are hidden
    /// from the shop once their board entity exists.
    /// </summary>
    void HandleOnEntityCreated (EntityManager<BoardDefinition, Board> boardManager, Board board)
    {
        if (board == null)
            return;
        if (board.Definition == null)
            return;
        if (string.IsNullOrEmpty(board.Definition.PartialIAPIdentifier))
            return;

        TryUpdateItems();
    }

    void HandleFacebookLogin ()
    {
        if (scrollPanel.ScrollRoot == null)
            return;
        TryUpdateItems();
    }

    /// <summary>
    /// Destroys every row object and empties the list but keeps the list instance, so items stays
    /// non-null afterwards.
    /// </summary>
    void ClearItems ()
    {
        if (items == null)
            return;

        for (int i = 0; i < items.Count; i++) {
            Destroy(items[i].gameObject);
        }
        items.Clear();
    }

    /// <summary>
    /// Builds rows only while none exist; once items is non-null this does nothing, so later
    /// rebuilds must call CreateItems directly.
    /// </summary>
    void Refresh ()
    {
        //Can't create stuff when the panel is hidden
        if (items != null)
            return;

        CreateItems();
    }

    /// <summary>
    /// Polling every frame retries creation until the configuration supplies shop items, because
    /// CreateItems leaves items null while the configured list is empty.
    /// </summary>
    void LateUpdate ()
    {
        Refresh();
    }

    /// <summary>
    /// The template prefab is active only while it is cloned, so every clone starts active and the
    /// template itself stays hidden.
    /// </summary>
    void CreateItems ()
    {
        scrollPanel.ScrollRoot.localScale = Vector3.one;
        itemPrefab.SetActive(true);
        CreateItems(itemPrefab, scrollPanel.ScrollRoot, game.Director.ConfigurationManager.Config.ShopItems);
        itemPrefab.SetActive(false);
    }
    
    /// <summary>
    /// When the configured list is empty, existing rows survive, since the early return comes
    /// before ClearItems.
    /// </summary>
    void CreateItems (GameObject prefab, Transform parent, List<ShopItem> shopItems)
    {

        //The items are not yet available
        if (shopItems.Count == 0)
            return;

        ClearItems();
        
        items = new List<MainMenuShopItem> ();
        int collectionIndex = 0;

        for (int i = 0; i < shopItems.Count; i++) {
            ShopItem item = shopItems [i];

            if (item.Type == ShopItemType.FacebookLogin && game.Director.FacebookClient.IsSessionValid)
                continue;

            if (item.Type == ShopItemType.Headstart)
                continue;

            if (item.Type == ShopItemType.FinalBlast)
                continue;

            if (item.Type == ShopItemType.Shield)
                continue;

            if (item.Type == ShopItemType.FacebookLike && game.Director.UserSettings.LikedOnFacebook == true)
                continue;

            if (item.Type == ShopItemType.TwitterFollow && game.Director.UserSettings.FollowedOnTwitter == true)
                continue;

            // Only one collection pack is shown. collectionIndex numbers Collection entries from
            // 1, and an entry is kept when its number minus one equals PackNumber; for example,
            // PackNumber 1 keeps the second Collection entry.
            if (item.Type == ShopItemType.Collection) {
                collectionIndex++;
                if (game.Director.UserSettings.PackNumber != (collectionIndex - 1))
                    continue;
            }

            // The watch-ad offer needs an available free-coins video and a day ID later than the
            // last day a daily video was seen, so it appears at most once per day.
            if(item.Type == ShopItemType.WatchAd) {
                if (game.Director.AdProviderManager == null || !game.Director.AdProviderManager.IsFreeCoinsVideoAvailable(true))
                    continue;
                int day = DateHelper.GetDayID();
                if(day <= game.Director.UserSettings.DailyVideoLastSeenDay)
                    continue;
            }

            if (item.Type == ShopItemType.RemoveAds && game.Director.UserSettings.PayingUser)
                continue;
            
            if( !string.IsNullOrEmpty(item.PartialIAPIdentifier) ) {
                BoardDefinition boardDefinition = game.Director.boardDatabase.FindBoardDefinitionWithPartialInAppId(item.PartialIAPIdentifier);
                if(game.Director.UserSettings.Boards.GetEntityFromDefinition(boardDefinition) != null) { // if entity of server defined iap is already present, do not show item in shop
                    continue;
                }
            }

            if (item.Title == "FORCE_FIELD_TIMES")
                continue;

            // Dividers use the splitter prefab; every other kept entry uses the prefab passed in.
            if (item.Type == ShopItemType.Divider) {
                items.Add (CreateItem (itemSplitterPrefab, parent, item));
            } else {
                items.Add (CreateItem (prefab, parent, item));
            }
            
        }

        // Reversing puts the last configured entry first in the list; layout stacks from y = 0
        // upward, so the first configured entry ends up highest.
        items.Reverse ();

        UpdateScrollArea(true);
    }

    /// <summary>
    /// Works in two passes. The first sums row heights and takes the widest row; the second centres
    /// each row on x and stacks the rows upward from zero. For example, three rows of height 100
    /// get y centres 50, 150 and 250 and a total height of 300.
    /// </summary>
    void UpdateScrollArea(bool focusTop = false)
    {
        Vector2 totalSize = new Vector2(0, 0f);

        //calculate the total size of the scrollport
        for (int i = 0; i < items.Count; i++) {
            MainMenuShopItem item = items[i];

            //Remember the position of the power ups to be able to scroll to that location when user levels up
            if (item.shopItem.Type == ShopItemType.PowerupLevelup && item.shopItem.PowerupType == PowerupType.Magnet)
                startScrollpos = totalSize.y;

            totalSize.x = Mathf.Max(totalSize.x, item.container.size.x);
            totalSize.y += item.container.size.y;
        }

        //apply layout shop items
        Vector3 itemPosition = new Vector3(totalSize.x * 0.5f, 0f, 0f);
        for (int i = 0; i < items.Count; i++) {
            MainMenuShopItem item = items[i];
            item.transform.localPosition = itemPosition + new Vector3(0f, item.container.size.y * 0.5f, 0f);
            itemPosition += new Vector3(0f, item.container.size.y, 0f);
        }

        scrollPanel.SetTotalContentSize(totalSize.x, totalSize.y);

        if(focusTop) {
            // Scrolls to the top edge of the content, using the negated difference between content
            // height and panel height; for example, 300 of content in a 200 panel scrolls to -100.
            scrollPanel.SetScroll(new Vector2(0f, -(totalSize.y - scrollPanel.size.y)));
        }
    }

    /// <summary>
    /// Colliders are enabled in all children, inactive ones included. The button is wired to send a
    /// "Clicked" message to this object, with the row itself as payload.
    /// </summary>
    MainMenuShopItem CreateItem (GameObject prefab, Transform parent, ShopItem shopItem)
    {
        GameObject go = (GameObject)Instantiate (prefab);

        Collider[] cols = go.GetComponentsInChildren<Collider>(true);
        for (int i = 0; i < cols.Length; i++)
            cols[i].enabled = true;

        go.transform.parent = parent;
        go.transform.localScale = Vector3.one;
        MainMenuShopItem item = go.GetComponent<MainMenuShopItem> ();
        item.Initialize (shopItem, game.Director.InAppPurchaseManager);
        item.UpdateUI(game);

        if(item.button != null) {
            item.button.receiver = gameObject;
            item.button.methodName = "Clicked";
            item.button.payload = item;
        }
        item.OnExpandClicked += HandleItemOnExpandClicked;
        return item;
    }

    /// <summary>
    /// Acts only when the clicked row has just become expanded, since the row toggles itself before
    /// raising the event. It then collapses every other row so at most one stays open; collapsing a
    /// row leaves the others as they are.
    /// </summary>
    void HandleItemOnExpandClicked (MainMenuShopItem obj)
    {
        if(obj.Expanded) {
            game.Director.Sounds.openShopItem.Play();
            foreach(MainMenuShopItem item in items) {
                item.Expanded = item == obj;
            }
        }
    }

    /// <summary>
    /// Reads the static last-purchased item instead of the event argument. Only the purchase types
    /// that affect filtering (like, follow, watch-ad, collection, remove-ads) trigger a rebuild.
    /// </summary>
    void HandleShopItemTypePurchased (ShopItemType obj)
    {
        ShopItem shopItem = ShopItem.LastShopItemPurchased;
        if (shopItem == null)
            return;
        if (shopItem.Type == ShopItemType.FacebookLike || shopItem.Type == ShopItemType.TwitterFollow || shopItem.Type == ShopItemType.WatchAd
            || shopItem.Type == ShopItemType.Collection || shopItem.Type == ShopItemType.RemoveAds) {
            TryUpdateItems ();
        }
    }

    /// <summary>
    /// While this object is inactive, the rebuild is deferred through a flag that TabShown
    /// consumes.
    /// </summary>
    void TryUpdateItems ()
    {
        if (gameObject.activeSelf) {
            CreateItems ();
        } else {
            createItemsOnTabShown = true;
        }
    }
    
    /// <summary>
    /// Ignores clicks while a purchase fiber is running; isBuying is cleared only after the
    /// purchase coroutine has finished.
    /// </summary>
    void Clicked (UIEvent e)
    {
        if (isBuying)
            return;
        
        MainMenuShopItem shopItem = (MainMenuShopItem)e.payload;
        FiberCtrl.Pool.Run (Purchase (shopItem.shopItem), false);
    }

    IEnumerator Purchase (ShopItem shopItem)
    {
        isBuying = true;
        yield return shopItem.Purchase(game);
        // The row is looked up again by ConsideredEqual instead of being kept, so a rebuild during
        // the purchase still refreshes the current matching row, or nothing if no row matches.
        MainMenuShopItem item = GetMainMenuShopItemFromType (shopItem);
        if (item != null) {
            item.UpdateUI(game);
        }
        isBuying = false;
    }

    MainMenuShopItem GetMainMenuShopItemFromType (ShopItem shopItem)
    {
        for (int i = 0; i < items.Count; i++) {
            if (items [i].shopItem.ConsideredEqual (shopItem))
                return items [i];
        }
        return null;
    }
    
    /// <summary>
    /// Refresh first creates rows if none exist yet; each row whose type matches is expanded and
    /// every other row is collapsed.
    /// </summary>
    public void ExpandShopItemType (ShopItemType type)
    {
        Refresh ();
        for (int i = 0; i < items.Count; i++) {
            items [i].Expanded = items [i].shopItem.Type == type;
        }
    }

    /// <summary>
    /// Only the first row with the given type is refreshed.
    /// </summary>
    public void UpdateShopItem (ShopItemType type)
    {
        for (int i = 0; i < items.Count; i++) {
            if (items [i].shopItem.Type == type) {
                items [i].UpdateUI (game);
                break;
            }
            
        }
    }
    
    /// <summary>
    /// Prepares to focus on powerups when the shop is being shown.
    /// This means when the shop is opened the scrollview will focus down on the magnet
    /// </summary>
    public void PrepareFocusOnPowerus()
    {
        // The flag is consumed on the next TabShown, which scrolls using the offset recorded for
        // the magnet power-up row.
        shouldSetScrollPos = true;
    }

    /// <summary>
    /// Rebuilds on a deferred request or, once rows exist, when the day ID has changed. A forward
    /// day change also resets the free gear box count; on the first showing the day is only
    /// recorded and the gear box date is checked. Every row's UI is then refreshed.
    /// </summary>
    void TabShown ()
    {
        bool shouldRefresh = createItemsOnTabShown;
        createItemsOnTabShown = false;

        if (items != null) {
            int day = DateHelper.GetDayID();
            //如果已经过了一天，则进入刷新
            if(day != lastShownDay) {
                if (day > lastShownDay) {
                    game.Director.UserSettings.FreeGearBoxeS.ResetFreeGearBoxNum(game.Director.UserSettings.vip.EnableVip);
                }
                lastShownDay = day;
                shouldRefresh = true;
            }
        } else {
            lastShownDay = DateHelper.GetDayID();
            game.Director.UserSettings.FreeGearBoxeS.CheckDate(game.Director.UserSettings.vip.EnableVip); //天数检查
        }

        if(shouldRefresh) {
            CreateItems();
        }
	    // Creates rows if none exist yet, which covers the first showing.
	    Refresh();
        for (int i = 0; i < items.Count; i++) {
            items [i].UpdateUI (game);
        }
        if(shouldSetScrollPos) {
            scrollPanel.SetScroll(new Vector2(0f, 0.96f - startScrollpos));
            shouldSetScrollPos = false;
        }

    }
}
