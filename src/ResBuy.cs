/*
 * Offers fixed diamond and coin packs from a static table as a horizontal row of buttons. Start
 * builds one ResBuyItem per table entry inside the scroll panel and sets the description; each
 * button calls Clicked on this object by method name with the item as payload. Clicked starts
 * Purchase on the fiber pool, which pauses the game, buys through IAPHelper, credits the pack on
 * success and saves. Initialize must set the game before any purchase. The static helpers let
 * other code pick a pack by needed amount or by identifier.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResBuy : MonoBehaviour
{
    private Game game;

    public GameObject itemPrefab;
    
    public UIScrollableHorizontalPanelBase scrollPanel;

    private List<ResBuyItem> items;

    public UILabel desLabel;

    static List<ResSellData> resSellDatas;
    bool isBuying = false;

    /// <summary>
    /// Packs of each type are listed largest first; getNeededResSell scans from the end, so it
    /// meets each type's packs smallest first.
    /// </summary>
    static ResBuy()
    {
        List<ResSellData> list = new List<ResSellData>();
        list.Add(new ResSellData()
        {
            type = ShopItemType.BuyDiamonds,
            value = 50,
            price = 30,
            icon = "gui_currency_bucks_5",
            identifier = "fifty_diamonds_buy"

        });
        list.Add(new ResSellData()
        {
            type = ShopItemType.BuyDiamonds,
            value = 20,
            price = 18,
            icon = "gui_currency_bucks_4",
            identifier = "twenty_diamonds_buy"
        });
        list.Add(new ResSellData()
        {
            type = ShopItemType.BuyDiamonds,
            value = 8,
            price = 8,
            icon = "gui_currency_bucks_3",
            identifier = "eight_diamonds_buy",
        });
        list.Add(new ResSellData()
        {
            type = ShopItemType.BuyDiamonds,
            value = 1,
            price = 2,
            icon = "gui_currency_bucks_1",
            identifier = "one_diamonds_buy",
        });


        list.Add(new ResSellData()
        {
            type = ShopItemType.BuyCoins,
            value = 76000,
            price = 18,
            icon = "gui_currency_coins_3",
            identifier = "Seven_thousand_six_coin",
        });

        list.Add(new ResSellData()
        {
            type = ShopItemType.BuyCoins,
            value = 30000,
            price = 8,
            icon = "gui_currency_coins_2",
            identifier = "Thirty_thousand_coin"
        });

        list.Add(new ResSellData()
        {
            type = ShopItemType.BuyCoins,
            value = 6000,
            price = 2,
            icon = "gui_currency_coins_1",
            identifier = "Six_thousand_coin"
        });
        resSellDatas = list;
    }
    /// <summary>
    /// Returns the smallest pack of the type that gives at least the requested value and costs 8 or
    /// more; if none qualifies it returns the type's first-listed pack, and null for a type with no
    /// packs. E.g. 5000 coins skips the 6000 pack (price 2) and returns 30000; 3 diamonds returns
    /// the 8 pack; 100000 coins returns 76000.
    /// </summary>
    static public ResSellData getNeededResSell(int value, ShopItemType type)
    {       
        ResSellData reselldata = null;

        for (int i = resSellDatas.Count - 1; i >= 0; i--)
        {
            ResSellData data = resSellDatas[i];
            if (data.type == type)
            {               
                reselldata=data ;
                    if (reselldata.value >= value && reselldata.price >= 8)
                    {
                        return reselldata;
                    }
            }           
        }
        return reselldata;
    }

    /// <summary>
    /// Returns the pack with the given identifier, or null if none matches.
    /// </summary>
    static public ResSellData getShopItemByIdentifier(string identifier)
    {
        for (int i = resSellDatas.Count - 1; i >= 0; i--)
        {
            ResSellData data = resSellDatas[i];
            if (data.identifier == identifier)
            {
                return data;
            }
        }
        return null;
    }

    public void Initialize(Game g)
    {
        game = g;
    }

    void TabShown()
    {
        desLabel.text = "钥匙用来购买复活、滑板、角色、完成任务等\n金币用来购买道具、滑板、升级技能等";
    }

    void Start()
    {
        if (items == null)
        {
            CreateItems();
        }
        TabShown();
    }
    public void toTabShown()
    {
        TabShown();
    }
    #region 创建 道具 按钮
    /// <summary>
    /// Builds nothing if the scroll panel has no root. The template is active only while cloning so
    /// the copies start active, then it is hidden again.
    /// </summary>
    void CreateItems()
    {
        ClearItems();

        if (scrollPanel.ScrollRoot)
        {
            items = new List<ResBuyItem>();
            scrollPanel.ScrollRoot.localScale = Vector3.one;

            itemPrefab.SetActive(true);
            CreateItems(itemPrefab, scrollPanel.ScrollRoot);
            itemPrefab.SetActive(false);
        }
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
    void CreateItems(GameObject prefab, Transform parent)
    {
   
        for (int i = 0; i < resSellDatas.Count; i++)
        {
            items.Add(CreateItem(prefab, parent, resSellDatas[i]));
        }

        UpdateScrollArea(true);
    }
    ResBuyItem CreateItem(GameObject prefab, Transform parent, ResSellData resSellData)
    {
        GameObject newObject = (GameObject)Instantiate(prefab);

        // Includes inactive children, so every collider on the clone is turned on.
        Collider[] collider = newObject.GetComponentsInChildren<Collider>(true);

        foreach(Collider c in collider)
        {
            c.enabled = true;
        }

        newObject.transform.parent = parent;
        newObject.transform.localScale = Vector3.one;

        ResBuyItem item = newObject.GetComponent<ResBuyItem>();

        item.upData(resSellData);
        #region 设定按钮
        if (item.button != null)
        {
            item.button.receiver = gameObject;
            item.button.methodName = "Clicked";
            item.button.payload = item;
        }
        #endregion
        return item;
    }
    void Clicked(UIEvent e)
    {
        ResBuyItem item = (ResBuyItem)e.payload;
        FiberCtrl.Pool.Run(Purchase(item.resSellData));
    }
    /// <summary>
    /// The paused state from before the purchase is saved and restored afterwards, whether or not
    /// the purchase succeeds.
    /// </summary>
    System.Collections.IEnumerator Purchase(ResSellData data)
    {
        isBuying = true;
        bool wasGamePaused = game.Paused;
        game.Paused = true;
        yield return null;

        bool success = false;
        yield return IAPHelper.BuyAppPurchase(game.Director, data.getInAppProduct(), (obj) =>
        {
            success = obj == InAppPurchaseStatus.Succeeded;
        });

        // Only a Succeeded status credits the pack; any type other than coins is credited as
        // diamonds, then the settings are saved.
        if (success)
        {
            if (data.type == ShopItemType.BuyCoins)
            {
                game.Director.UserSettings.Currency.Coins += data.value;
            }
            else
            {
                game.Director.UserSettings.Currency.Diamonds += data.value;
            }

            game.Director.UserSettings.Save();
        }

        game.Paused = wasGamePaused;

        isBuying = false;
    }
    #region 刷新按钮位置
    /// <summary>
    /// Lays items left to right from x = 0, each centred in its own width, with y at half the
    /// tallest height; widths 100 and 120 put the centres at 50 and 160 and a content width of 220.
    /// With focusLeft the scroll offset becomes content width minus panel width, e.g. 220 - 200 =
    /// 20.
    /// </summary>
    void UpdateScrollArea(bool focusLeft = false)
    {
        Vector2 totalSize = new Vector2(0f, 0f);

        for (int i = 0; i < items.Count; i++)
        {
            ResBuyItem item = items[i];

            totalSize.y = Mathf.Max(totalSize.y, item.container.size.y);
            totalSize.x += item.container.size.x;
        }

        Vector3 pivotPoint = new Vector3(0f, totalSize.y * 0.5f, 0f);

        for (int i = 0; i < items.Count; i++)
        {
            ResBuyItem item = items[i];

            item.transform.localPosition = pivotPoint + new Vector3(item.container.size.x * 0.5f, 0f, 0f);

            pivotPoint += new Vector3(item.container.size.x, 0f, 0f);
        }

        scrollPanel.SetTotalContentSize(totalSize.x, totalSize.y);

        if (focusLeft)
        {
            scrollPanel.SetScroll(new Vector2(totalSize.x - scrollPanel.size.x, 0f));
        }
    }
    #endregion
    #endregion
}
