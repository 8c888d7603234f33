/*
 * Hosts the shop's three tabs (resources, upgrades and others), hands the game to each page and
 * routes tab switches to the matching page. Redeemed codes return through redeemCallbackFunc. A
 * "vip" code goes to the activity tab, a configured shop item to its own purchase handler, and a
 * resource pack straight into the currency totals.
 */
using UnityEngine;
using P31;


public class MainMenuAllShop : MonoBehaviour
{
    /// <summary>
    /// toTab passes these names to MainMenuTabs.ShowTab, so they must match the tab names there.
    /// </summary>
    public enum AllShopTab{
        resPanel = 0,
        upPanel,
        otherPanel
    }

    private Game game;

    public ResBuy resBuy;
    public UpBuy upBuy;
    public UpBuy otherBuy;
    public MainMenuTabs tab;

    public GameObject cheatCoins;
    public GameObject cheatBucks;

    public void Initialize(Game g)
    {
        game = g;
        resBuy.Initialize(game);

        tab.InitializePages(g);

        upBuy.Initialize(game);

        otherBuy.Initialize(game);

        // Both cheat objects are hidden whenever the shop is initialized.
        cheatCoins.SetActive(false);
        cheatBucks.SetActive(false);
    }

    void TabShown()
    {
        // Refreshes both upgrade pages, then runs the director's push window for opening the shop
        // in a fiber.
        upBuy.TryUpdateItems();
        otherBuy.TryUpdateItems();

        int iExitCode = -1;
        FiberCtrl.Pool.Run(game.Director.ShowGamePushView(GamePushView.PushWindow.openAllShop, delegate(int exitCode)
        {
            iExitCode = exitCode;
        }));
    }

    public void toTab(AllShopTab toTab)
    {
        tab.ShowTab(toTab.ToString());
        switch (toTab)
        {
            case AllShopTab.resPanel:
                resBuy.toTabShown();
                break;
            case AllShopTab.upPanel:
                upBuy.toTabShown();
                break;
            // otherPanel, and any other value, goes to otherBuy.
            default:
                otherBuy.toTabShown();
                break;
        }
    }

    private void CheatCoinsClicked(UIEvent e)
    {

    }

    private void CheatBucksClicked(UIEvent e)
    {
    }
    public void redeemCallbackFunc(string identify,Status status) {
        // Any status other than success is ignored.
        if (status == Status.Success) {
            if (identify == "vip")
            {
                MainMenuView menu = game.GameMenu.GetView<MainMenuView>();
                if (menu != null)
                {
                    menu.activity.tab.buyVipCallback(identify,PayStatus.Success,string.Empty);
                }
            }
            else 
            {
                ShopItem upShopItem = game.Director.ConfigurationManager.Config.FindShopItemWithIAPIdentifier(identify);
                // The record is added before any lookup, so an identifier is recorded even when
                // neither the shop config nor the resource list knows it.
                game.Director.UserSettings.purchaseRecords.addNewRecord(identify);
                if (upShopItem != null)
                {
                    upShopItem.PurchaseSucceded(game);
                }
                else 
                {
                    // Fallback for identifiers absent from the shop config: coins or diamonds are
                    // credited by the pack's value, and settings are saved even when the type is
                    // neither.
                    ResSellData resData = ResBuy.getShopItemByIdentifier(identify);
                    if (resData != null) {
                        if (resData.type == ShopItemType.BuyCoins)
                        {
                            game.Director.UserSettings.Currency.Coins += resData.value;
                        }
                        else if (resData.type == ShopItemType.BuyDiamonds)
                        {
                            game.Director.UserSettings.Currency.Diamonds += resData.value;
                        }
                        game.Director.UserSettings.Save();
                    }
                    
                }
            }   
        }
    }

    void exchangeClicked(UIEvent e) 
    {
        SdkWorkManager.instance.redeem(redeemCallbackFunc);
        
    }

}
