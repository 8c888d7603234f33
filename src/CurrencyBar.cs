/*
 * Shows the player's coin and bucks totals and updates them from currency change events. Each
 * update is either written at once or shown as a half-second count, run on two manually stepped
 * fibers. Initialize supplies the game, currency and director; until it runs, OnEnable and
 * OnDisable do nothing. Event subscriptions last from OnEnable to OnDisable. A sale sticker
 * appears when any bucks offer has sale info in the configuration, and it is rechecked on every
 * configuration update.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Fibers;
using UnityEngine;

public class CurrencyBar : MonoBehaviour {
	
    public UILabel coinsLabel;
    public UILabel diamondsLabel;
    
    public Instantiator2 saleSticker;

    public UISprite bg1;
    public UISprite bg2;

    CurrencyManager currency;
    ViewDirector viewDirector;
    Game game;
    bool dontUpdateOnEnable;

    /// <summary>
    /// A buffer with capacity and maximum capacity of 64, shared by both labels to format numbers
    /// without allocating.
    /// </summary>
    StringBuilder sbCache = new StringBuilder(64,64);

    /// <summary>
    /// A value of -1 means nothing has been shown yet. The first ForceUpdate therefore sees a
    /// change and writes the labels.
    /// </summary>
    int lastCoins = -1;
    int lastBucks = -1;
    
    /// <summary>
    /// Manual-bucket fibers advance only when Update steps them, once per frame. Each label has its
    /// own fiber, so both can count at the same time.
    /// </summary>
    Fiber coinFiber;
    Fiber bucksFiber;
    
    bool animateCurrency;
        
    /// <summary>
    /// Also resets the last shown totals to -1. dontUpdateOnEnable skips the immediate label
    /// refresh in OnEnable.
    /// </summary>
    public void Initialize(Game game, CurrencyManager currency, ViewDirector viewDirector, bool dontUpdateOnEnable = false) {
        this.game = game;
        this.currency = currency;
        this.viewDirector = viewDirector;
        this.dontUpdateOnEnable = dontUpdateOnEnable;
        this.lastCoins = -1;
        this.lastBucks = -1;

        UpdateSaleSticker();
        
        this.coinFiber = new Fiber(FiberBucket.Manual);
        this.bucksFiber = new Fiber(FiberBucket.Manual);
        
        this.animateCurrency = true;
    }
        
    /// <summary>
    /// Skipped until Initialize has set currency.
    /// </summary>
    void OnEnable() {
        if(currency == null) {
            return;
        }
        
        currency.CoinsChanged += this.HandleCurrencyCoinsChanged;
        currency.DiamondChanged += this.HandleCurrencyDiamondChanged;
        game.Director.ConfigurationManager.ConfigurationUpdated += HandleConfigurationUpdated;
        
        UpdateSaleSticker();
        
        if(!dontUpdateOnEnable) {
            ForceUpdate();
        }
       
        // bg1 is shown on the main menu and bg2 in any other game state.
        if (game.CurrentState == Game.State.MainMenu) {
            this.bg1.gameObject.SetActive(true);
            this.bg2.gameObject.SetActive(false);
        } else {
            this.bg2.gameObject.SetActive(true);
            this.bg1.gameObject.SetActive(false);
        }
    }
    
    void OnDisable() {
        if(currency == null) {
            return;
        }
        
        currency.CoinsChanged -= this.HandleCurrencyCoinsChanged;
        currency.DiamondChanged -= this.HandleCurrencyDiamondChanged;
        game.Director.ConfigurationManager.ConfigurationUpdated -= HandleConfigurationUpdated;
    }
    
    /// <summary>
    /// Writes both totals without animation by calling the change handlers with the last shown
    /// values as the old ones. A handler returns early when its total is unchanged. animateCurrency
    /// is set back to true afterwards. A label is forced to refresh only when its stored total
    /// moved, for example from -1 to 250.
    /// </summary>
    public void ForceUpdate() {
        int pCoins = this.lastCoins;
        int pBucks = this.lastBucks;
        
        animateCurrency = false;
        HandleCurrencyCoinsChanged(currency, pCoins, currency.Coins);
        HandleCurrencyDiamondChanged(currency, pBucks, currency.Diamonds);
        animateCurrency = true;
        
        if(pCoins != this.lastCoins){
            coinsLabel.ForceUpdate();
        }
        
        if(pBucks != this.lastBucks){
            diamondsLabel.ForceUpdate();
        }
    }

    void Update () {
        if(coinFiber != null){
            coinFiber.Step();
        }

        if(bucksFiber != null){
            bucksFiber.Step();
        }
    }
    
    /// <summary>
    /// Updates both labels from obj without comparing values and fires both owned events. When
    /// animation is on, each count starts from the last shown total.
    /// </summary>
    public void forceUpdateCoinBucks(CurrencyManager obj){
        if (!animateCurrency) {
            sbCache.Length = 0;
            sbCache.AppendWithThousandsSeparatorNoAlloc(obj.Coins);
            coinsLabel.dynamicText.SetFromStringBuilder(sbCache);
            coinsLabel.MarkAsChanged();
        }else{
            this.coinFiber.Start(AnimateLabel(coinsLabel, sbCache, this.lastCoins, obj.Coins, 0.5f));
        }

        lastCoins = obj.Coins;
        game.Director.GameEventManager.FireEvent (GameEventType.CoinsOwned, obj.Coins);

        if (!animateCurrency) {
            diamondsLabel.text = Language.FormatNumber(obj.Diamonds);
        }else{
            this.bucksFiber.Start(AnimateLabel(diamondsLabel, sbCache, this.lastBucks, obj.Diamonds, 0.5f));
        }
        
        game.Director.GameEventManager.FireEvent (GameEventType.BucksOwned, obj.Diamonds);
        lastBucks = obj.Diamonds;
    }

    /// <summary>
    /// Returns early when the current total equals the old value passed in. The animation counts
    /// from lCoins, the old value given by the event, rather than from lastCoins.
    /// </summary>
    void HandleCurrencyCoinsChanged(CurrencyManager obj, int lCoins, int newCoins)
    {
        if(obj.Coins == lCoins) {
            return;
        }
        
        lastCoins = obj.Coins;
        if (!animateCurrency) {
            sbCache.Length = 0;
            sbCache.AppendWithThousandsSeparatorNoAlloc(obj.Coins);
            coinsLabel.dynamicText.SetFromStringBuilder(sbCache);
            coinsLabel.MarkAsChanged();
        }else{
            this.coinFiber.Start(AnimateLabel(coinsLabel, sbCache, lCoins, obj.Coins, 0.5f));
        }

        game.Director.GameEventManager.FireEvent (GameEventType.CoinsOwned, obj.Coins);
    }
    
    void HandleCurrencyDiamondChanged(CurrencyManager obj, int lDiamonds, int newDiamonds)
    {
        if(obj.Diamonds == lDiamonds) {
            return;
        }

        // lastBucks is updated before the label changes, so a ForceUpdate during the animation
        // compares against the new total.
        lastBucks = obj.Diamonds;
        if (!animateCurrency) {
            diamondsLabel.text = Language.FormatNumber(obj.Diamonds);
        }else{
            this.bucksFiber.Start(AnimateLabel(diamondsLabel, sbCache, lDiamonds, obj.Diamonds, 0.5f));
        }
        
        game.Director.GameEventManager.FireEvent (GameEventType.BucksOwned, obj.Diamonds);
    }
    
    /// <summary>
    /// Interpolates linearly from source to dest over duration seconds and rounds each frame's
    /// value. For example, counting from 100 to 300 over 0.5 s shows 200 at 0.25 s. The OnExit
    /// handler registered first writes dest exactly when the fiber exits.
    /// </summary>
    IEnumerator AnimateLabel(UILabel label, StringBuilder stringBuilder, int source, int dest, float duration) {
        yield return new Fiber.OnExit(() => {
            stringBuilder.Length = 0;
            stringBuilder.AppendWithThousandsSeparatorNoAlloc(dest);
            label.dynamicText.SetFromStringBuilder(stringBuilder);
            label.MarkAsChanged();
        });
        
        float timer = 0f;
        while(true) {
            float progress = Mathf.Clamp01(timer / duration);
            float value = Mathf.Lerp(source, dest, progress);
            stringBuilder.Length = 0;
            stringBuilder.AppendWithThousandsSeparatorNoAlloc(Mathf.RoundToInt(value));
            label.dynamicText.SetFromStringBuilder(stringBuilder);
            label.MarkAsChanged();
            
            // progress is already clamped to 1, so the frame drawn after timer passes duration
            // shows dest before the loop breaks.
            if(timer > duration) {
                break;
            }
            
            timer += Time.deltaTime;
            yield return null;
        }
    }

    bool buying;
    
    void BuyButtonClicked(UIEvent e)
    {	
        if(buying) {
            return;
        }
        
        FiberCtrl.Pool.Run(ShowBuy());
    }
    
    /// <summary>
    /// Outside the main menu, it pauses the game and registers an exit handler that restores the
    /// earlier pause state. On the main menu, it opens the AllShop tab of the main menu view, with
    /// buying set around that call.
    /// </summary>
    IEnumerator ShowBuy() {
        
        if(game.CurrentState != Game.State.MainMenu) {
            bool wasPaused = game.Paused;
            yield return new Fiber.OnExit(() => {
                game.Paused = wasPaused;
            });
        
            game.Paused = true;
        }else{
            buying = true;
            if (game.CurrentState == Game.State.MainMenu) {
                var mmv = game.GameMenu.GetView<MainMenuView>();
                mmv.tabs.ShowTab("AllShop");
            }
            buying = false;
        }
    }

    void HandleConfigurationUpdated (Configuration obj) {
        UpdateSaleSticker();
    }

    /// <summary>
    /// Hides the sticker when no configuration is loaded. Otherwise it shows the sticker if any
    /// non-null bucks item maps to product info with OnSale set, and it stops at the first match.
    /// </summary>
    void UpdateSaleSticker () {
        Configuration config = game.Director.ConfigurationManager.Config;
        
        if(config == null) {
            saleSticker.gameObject.SetActive(false);
            return;
        }
        
        bool foundOnSale = false;
        for(int q=0; q<config.ShopBucks.Count; q++) {
            ShopItem shopItem = config.ShopBucks[q];
            
            if(shopItem == null) {
                continue;
            }
            
            InAppProductTactileInfo iapi = config.FindInAppProductInfoFromPartialId(shopItem.PartialIAPIdentifier);
            if(iapi != null && iapi.OnSale != null) {
                foundOnSale = true;
                break;
            }
        }
        
        saleSticker.gameObject.SetActive(foundOnSale);
    }

}
