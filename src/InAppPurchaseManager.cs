/*
 * Manages in-app purchases by keeping a product list in step with the game configuration, asking
 * the store for product data once it is initialized, and running purchase and restore flows that
 * wait up to 15 seconds for the store. A successful purchase grants currency or items, then
 * appends a report entry to a queue that is saved to player prefs so it survives restarts.
 * ProcessTransactionDataToVerify sends those entries to the cloud one at a time, and the
 * constructor, app resume and each new purchase all restart it. Purchase and RestoreTransactions
 * wait on the productDataRequested flag, which the product-data fiber sets.
 */
using Fibers;
using P31RestKit;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InAppPurchaseManager
{
	/// <summary>
	/// Products are built from the current configuration before the update handler is attached, so
	/// later configuration updates merge into this list.
	/// </summary>
	public InAppPurchaseManager(GameDirector director)
	{
		this.director = director;
		
		inAppProducts = new List<InAppProduct>();
		foreach(var tactileProductInfo in director.ConfigurationManager.Config.InAppProducts)
		{
			inAppProducts.Add(new InAppProduct(tactileProductInfo));
		}
		
		director.ConfigurationManager.ConfigurationUpdated += ConfigurationUpdatedHandler;

		// The store wrapper gets MessageBoxRunner so it can show dialogs through the game's
		// overlay views.
		iap = new IAPEditor(MessageBoxRunner);
		
		iap.purchaseSuccessfulEvent += PurchaseSuccessfulHandler;
		iap.purchaseRefundedEvent += PurchaseRefundedHandler;

		FiberCtrl.Pool.Run(RequestProductDataWhenIAPInitialized());

		ActivityManager.onResumeEvent += ApplicationWillEnterForeground;

		// The queue must be loaded before the verification fiber starts, because that fiber reads
		// transactionDataToVerify right away; entries left unreported by an earlier run are
		// retried here.
		transactionDataToVerify = PersistedTransactionDataToVerify;
		FiberCtrl.Pool.Run(ProcessTransactionDataToVerify());
	}
	
	~InAppPurchaseManager()
	{
		director.ConfigurationManager.ConfigurationUpdated -= ConfigurationUpdatedHandler;

		iap.purchaseSuccessfulEvent -= PurchaseSuccessfulHandler;
		iap.purchaseRefundedEvent -= PurchaseRefundedHandler;

		ActivityManager.onResumeEvent -= ApplicationWillEnterForeground;
	}
	
	/// <summary>
	/// Pushes a message box whose text is the title and body joined by a newline, polls once per
	/// frame until the view reports Finished, then passes the view's exit code to the callback.
	/// </summary>
	private IEnumerator MessageBoxRunner(string title, string text, string button0Text, string button1Text,
	                                    System.Action<object> callback)
	{
		MessageBoxView view = director.Game.GameMenu.OverlayViews.PushView<MessageBoxView>();
		view.ShowMessage(string.Format("{0}\n{1}", title, text), button0Text, button1Text);
		
		while (view.Finished == false)
			yield return null;
		
		callback.Invoke(view.ExitCode);
	}
	
	/// <summary>
	/// On resume, product data is requested again and pending reports are retried; the in-progress
	/// flag stops a second drain from starting while one is already running.
	/// </summary>
	private void ApplicationWillEnterForeground()
	{
		FiberCtrl.Pool.Run(RequestProductDataWhenIAPInitialized());
		FiberCtrl.Pool.Run(ProcessTransactionDataToVerify());
	}
	
	/// <summary>
	/// The flag is set whenever the inner routine ends, including when purchases are disabled or
	/// the request errored, so it means an attempt finished, not that data arrived.
	/// </summary>
	private IEnumerator RequestProductDataWhenIAPInitialized()
	{
		yield return RequestProductDataWhenIAPInitializedInternal();
		productDataRequested = true;
	}
	
	private IEnumerator RequestProductDataWhenIAPInitializedInternal()
	{
		// Waits for initialization with no timeout.
		while (!iap.IsInitialized())
			yield return null;
		
		if (!iap.InAppPurchasesEnabled())
			yield break;
		
		// Request errors are ignored by the empty callback; the inner enumerator is stepped by
		// hand so each value it yields reaches the fiber scheduler.
		IEnumerator iter = iap.RequestProductData(inAppProducts, (error) => {
		});
		while (iter.MoveNext()) {
			yield return iter.Current;
		}
	}
	
	/// <summary>
	/// Merges the new configuration in place. Existing products keep their objects with refreshed
	/// info, new ones are added, and any not in the configuration are removed. Example: list A,B
	/// and config B,C gives B updated, then A,B,C, then A removed to leave B,C.
	/// </summary>
	public void ConfigurationUpdatedHandler(Configuration config)
	{
		HashSet<string> notRemovedProducts = new HashSet<string>();
		
		foreach(var tactileProductInfo in config.InAppProducts)
		{
			InAppProduct product = GetProductForIdentifier(tactileProductInfo.FullIdentifier);
			if (product != null)
			{
				product.TactileInfo = tactileProductInfo;
			}
			else
			{
				inAppProducts.Add(new InAppProduct(tactileProductInfo));
			}
			
			notRemovedProducts.Add(tactileProductInfo.FullIdentifier);
		}
		
		// The loop runs backward so RemoveAt does not shift entries that have not been checked
		// yet.
		for (int index=inAppProducts.Count - 1; index >= 0; --index)
		{
			if (!notRemovedProducts.Contains(inAppProducts[index].Identifier))
			{
				inAppProducts.RemoveAt(index);
			}
		}

		FiberCtrl.Pool.Run(RequestProductDataWhenIAPInitialized());
	}
	
	/// <summary>
	/// The callback gets a message string on timeout or when purchases are disabled, otherwise the
	/// store's error object, which is null on success.
	/// </summary>
	public IEnumerator RestoreTransactions(System.Action<object> callback)
	{
		float startTime = Time.realtimeSinceStartup;
		float maxTime = 15;
		
		while (!iap.IsInitialized())
		{
			// One 15-second budget measured from startTime covers both waits: if initialization
			// takes 10 seconds, product data has 5 seconds left.
			if (Time.realtimeSinceStartup - startTime > maxTime)
			{
				callback.Invoke("Timed out. Unable to contact the store.");
				yield break;
			}

			yield return null;
		}

		while(!productDataRequested)
		{
			if (Time.realtimeSinceStartup - startTime > maxTime)
			{
				callback.Invoke("Timed out. Unable to contact the store.");
				yield break;
			}
			yield return null;
		}
		
		if (!iap.InAppPurchasesEnabled())
		{
			callback.Invoke("In app purchases are not enabled. Not requesting product data from store.");
			yield break;
		}
		
		object error = null;

		// error is captured by the closure and stays null unless the store reports one.
		IEnumerator iter = iap.RestoreTransactions((receivedError) => {
			error = receivedError;
		});
		while (iter.MoveNext()) {
			yield return iter.Current;
		}
		
		callback.Invoke(error);
	}
	
	/// <summary>
	/// Uses the same gating and 15-second budget as RestoreTransactions.
	/// </summary>
	public IEnumerator Purchase(InAppProduct product, System.Action<object, InAppPurchaseStatus> callback)
	{
		float startTime = Time.realtimeSinceStartup;
		float maxTime = 15;
		
		while (!iap.IsInitialized())
		{
			if (Time.realtimeSinceStartup - startTime > maxTime)
			{
				callback.Invoke("Timed out. Unable to contact the store.", InAppPurchaseStatus.Failed);
				yield break;
			}

			yield return null;
		}
		
		while(!productDataRequested)
		{
			if (Time.realtimeSinceStartup - startTime > maxTime)
			{
				callback.Invoke("Timed out. Unable to contact the store.", InAppPurchaseStatus.Failed);
				yield break;
			}
				
			yield return null;
		}
		
		if (!iap.InAppPurchasesEnabled())
		{
			callback.Invoke("In app purchases are not enabled. Not requesting product data from store.", InAppPurchaseStatus.Failed);
			yield break;
		}

		director.Analytics.LogPurchaseBegin(product.Identifier);
		
		object error = null;
		// Defaults to Failed, so if the store's callback never fires the caller receives Failed
		// with a null error.
		InAppPurchaseStatus status = InAppPurchaseStatus.Failed;
		IEnumerator iter = iap.Purchase(product, (receivedError, transactionIdentifier, receivedStatus) => {
			error = receivedError;
			status = receivedStatus;
			
			if (error != null)
			{
				director.Analytics.LogPurchaseFailed(product.Identifier, error.ToString());
			}
		});
		while (iter.MoveNext()) {
			yield return iter.Current;
		}
		
		callback.Invoke(error, status);
	}

	/// <summary>
	/// Searches coins, then bucks, then shop items, returning the first entry whose full identifier
	/// matches, or null.
	/// </summary>
	private ShopItem GetShopItemForProduct(string productIdentifier)
	{
		foreach (var item in director.ConfigurationManager.Config.ShopCoins)
		{
			if (item.FullIAPIdentifier == productIdentifier)
			{
				return item;
			}
		}

		foreach (var item in director.ConfigurationManager.Config.ShopBucks)
		{
			if (item.FullIAPIdentifier == productIdentifier)
			{
				return item;
			}
		}
		
		foreach (var item in director.ConfigurationManager.Config.ShopItems)
		{
			if (item.FullIAPIdentifier == productIdentifier)
			{
				return item;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Grants the purchase according to the product's Type string. Coins and bucks add Amount and
	/// save at once, while skater and character both go through Characters. A type matching none of
	/// the branches grants nothing but is still logged and queued for reporting.
	/// </summary>
	private void PurchaseSuccessfulHandler(string productIdentifier, string transactionId, object platformSpecificData)
	{
		InAppProduct product = GetProductForIdentifier(productIdentifier);
		
		if (product == null)
		{
			// This may happen if the product identifier for this specific environment does not exist.
			// For example, if we hit the "add StoreKit test product" for the live environment.
			return;
		}
		
		if (product.Type == "coins")
		{
			director.UserSettings.Currency.Coins += product.Amount;
			director.UserSettings.Save();

			director.Analytics.LogCoinsPurchased(product.Amount);
			director.GameEventManager.FireEvent(GameEventType.BuyBuckOrCoinPack);
		}
		else if (product.Type == "bucks")
		{
			director.UserSettings.Currency.Diamonds += product.Amount;
			director.UserSettings.Save();

			director.Analytics.LogBucksPurchased(product.Amount);
			director.GameEventManager.FireEvent(GameEventType.BuyBuckOrCoinPack);
		}
		else if (product.Type == "board")
		{
			director.UserSettings.Boards.TryHandleIAPPurchase(director, product);
		}
		else if (product.Type == "skater")
		{
			director.UserSettings.Characters.TryHandleIAPPurchase(director, product);
		}
		else if (product.Type == "collection"){
			// Collections save through Game.SaveUserSettings rather than UserSettings.Save.
			director.UserSettings.PackNumber++;
			director.Game.SaveUserSettings();
		}
		else if (product.Type == "character")
		{
			director.UserSettings.Characters.TryHandleIAPPurchase(director, product);
		}
		
		director.Analytics.LogPurchaseCompleted(product.Identifier);
		
		string currencyCode = product.TactileInfo.CurrencyCode;
		// The USD price comes from configuration and the local price from store info when present;
		// an unparseable store price leaves localPrice at 0, since TryParse sets it to 0 on
		// failure.
		double priceUSD = product.TactileInfo.Price;

		string localPriceCurrencyCode = string.Empty;
		double localPrice = 0.0;

		if (product.StoreInfo != null)
		{
			localPriceCurrencyCode = product.StoreInfo.currencyCode;
			double.TryParse(product.StoreInfo.price, out localPrice);
		}

		// platformSpecificData must be an AmazonReceipt; the cast throws otherwise.
		string orderId = ((AmazonReceipt)platformSpecificData).token;

		// The productId and orderId keys are read back by ProcessTransactionDataToVerify, so they
		// must keep these names.
		Dictionary<string, string> eventParams = new Dictionary<string, string>{
			{"productId", product.TactileInfo.FullIdentifier},
			{"externalId", director.FacebookClient.CachedMe != null ? director.FacebookClient.CachedMe.Id : string.Empty},
			{"platform", "google"},
			{"price", priceUSD.ToString()},
			{"currency", currencyCode},
			{"localPrice", localPrice.ToString()},
			{"localCurrencyCode", localPriceCurrencyCode},
			{"title", product.TactileInfo.Title},
			{"description", product.TactileInfo.Description},
			{"os", "android"},
			{"orderId", orderId}
		};

		transactionDataToVerify.Add(new TransactionData{EventParams = eventParams});

		// The queue is saved before reporting starts, so the entry survives if the app stops
		// before the server accepts it.
		PersistedTransactionDataToVerify = transactionDataToVerify;
		FiberCtrl.Pool.Run(ProcessTransactionDataToVerify());
	}

	/// <summary>
	/// Serialized with the short JSON keys "r" and "ep"; entries already saved use these keys and
	/// would not map if they changed.
	/// </summary>
	class TransactionData {
		[JsonSerializableAttribute("r")]
		public string Base64EncodedTransactionReceipt {
			get;
			set;
		}

		[JsonSerializableAttribute("ep", JsonOption.Container, typeof(string))]
		public Dictionary<string, string> EventParams {
			get;
			set;
		}
	}

	const string PREFS_TRANSACTION_DATA_TO_VERIFY = "transactionDataToVerify";
	const string VALID_PURCHASE_EVENT_ID = "ValidPurchase";

	IIAP iap;
	GameDirector director;
	List<InAppProduct> inAppProducts;
	bool productDataRequested;
	bool productDataRequestInProgres;
	/// <summary>
	/// Guards against more than one drain fiber at a time.
	/// </summary>
	bool processTransactionDataToVerifyInProgress;
	/// <summary>
	/// In-memory queue mirrored to player prefs after each change; index 0 is the next entry to
	/// report.
	/// </summary>
	List<TransactionData> transactionDataToVerify;

	private IEnumerator ProcessTransactionDataToVerify()
	{
		if (processTransactionDataToVerifyInProgress)
			yield break;

		processTransactionDataToVerifyInProgress = true;

		// OnExit clears the guard whenever the fiber ends, including the early exit on error, so
		// later runs can start.
		yield return new Fiber.OnExit(() => {
			processTransactionDataToVerifyInProgress = false;
		});
		
		while (transactionDataToVerify.Count > 0)
		{
			TransactionData transactionData = transactionDataToVerify[0];
			
			object error = null;
			bool isNew = false;
			bool isSandbox = false;

			IEnumerator iter = director.CloudClient.ReportPurchase(transactionData.Base64EncodedTransactionReceipt, transactionData.EventParams,
				(err, receiptCb, isNewCb, isSandboxCb) =>
			{
				if (err != null)
				{
					error = err;
				}
				else
				{
					isNew = isNewCb;
					isSandbox = isSandboxCb;
				}
			});

			do {
				yield return iter.Current;
			} while (iter.MoveNext());
			
			if (error != null)
			{
				// Will retry on next app open or next InAppPurchaseManager initialization
				yield break;
			}
			
			// An entry is removed and the queue re-saved only after a successful report, so a
			// failed entry stays at the head.
			transactionDataToVerify.RemoveAt(0);
			PersistedTransactionDataToVerify = transactionDataToVerify;
				
			// If the configuration no longer lists the product, the purchase is logged as invalid
			// and the user is not marked as paying.
			InAppProduct product = GetProductForIdentifier(transactionData.EventParams["productId"]);

			if (product != null)
			{
				director.UserSettings.PayingUser = true;
				director.UserSettings.Save();

				// A report the server marks new is logged as a validated purchase of quantity 1
				// with its order id; otherwise it is logged as restored.
				if (isNew)
				{
					director.Analytics.LogValidatedPurchase(product, 1, transactionData.EventParams["orderId"]);
				}
				else
				{
					director.Analytics.LogRestoredPurchase(product.Identifier);
				}
			}
			else
			{
				director.Analytics.LogInvalidPurchase(transactionData.EventParams["productId"]);
			}
		}
	}
	
	private void PurchaseRefundedHandler(string productIdentifier, string transactionId)
	{
		InAppProduct product = GetProductForIdentifier(productIdentifier);
		
		if (product == null)
		{
			// This may happen if the product identifier for this specific environment does not exist.
			// For example, if we hit the "add StoreKit test product" for the live environment.
			return;
		}
	}
	
	/// <summary>
	/// Linear search returning the first product whose Identifier matches, or null, which callers
	/// must handle.
	/// </summary>
	public InAppProduct GetProductForIdentifier(string identifier)
	{
		foreach (InAppProduct product in inAppProducts)
		{
			if (product.Identifier == identifier)
				return product;
		}
		
		return null;
	}
	
	public InAppProduct GetInAppProductForNeededCoins(int neededCoins)
	{
		return GetInAppProductForNeededAmount("coins", neededCoins);
	}
	
	public InAppProduct GetInAppProductForNeededDiamonds(int neededDiamonds)
	{
		return GetInAppProductForNeededAmount("bucks", neededDiamonds);
	}
	
	/// <summary>
	/// Returns the product of the given type with the largest Amount; on ties the first found is
	/// kept, and null means no product has that type.
	/// </summary>
	private InAppProduct GetBiggestProduct(string type)
	{
		InAppProduct biggestProduct = null;
		
		foreach (InAppProduct product in inAppProducts)
		{
			if (product.Type == type)
			{
				if (biggestProduct == null || product.Amount > biggestProduct.Amount)
					biggestProduct = product;
			}
		}
		
		return biggestProduct;
	}
	
	/// <summary>
	/// Picks the smallest product of the type that covers neededAmount, otherwise the biggest one.
	/// Example: packs of 100, 500 and 1200 with 300 needed start at 1200, and 500 replaces it while
	/// 100 is too small; with 2000 needed, none qualify and 1200 is returned.
	/// </summary>
	private InAppProduct GetInAppProductForNeededAmount(string type, int neededAmount)
	{
		InAppProduct chosenProduct = GetBiggestProduct(type); // Returned if none is large enough
		
		foreach (InAppProduct product in inAppProducts)
		{
			if (product.Type == type && product.Amount >= neededAmount)
			{
				if (chosenProduct == null || product.Amount < chosenProduct.Amount)
					chosenProduct = product;
			}
		}
		
		return chosenProduct;
	}
	
	/// <summary>
	/// Each read parses a new list from the secured pref, and an empty string yields an empty list;
	/// writing null stores an empty string, which reads back as an empty list.
	/// </summary>
	private static List<TransactionData> PersistedTransactionDataToVerify
	{
		get
		{
			string data = TactilePlayerPrefs.GetSecuredString(PREFS_TRANSACTION_DATA_TO_VERIFY, string.Empty);

			if (data.Length > 0)
			{
				return JsonSerializer.ArrayListToGenericList<TransactionData>(data.arrayListFromJson());
			}
			else
			{
				return new List<TransactionData>();
			}
		}
		set
		{
			if (value != null)
				TactilePlayerPrefs.SetSecuredString(PREFS_TRANSACTION_DATA_TO_VERIFY, JsonSerializer.GenericListToArrayList(value).toJson());
			else
				
				TactilePlayerPrefs.SetSecuredString(PREFS_TRANSACTION_DATA_TO_VERIFY, string.Empty);
		}
	}

	private bool UserIsCheating
	{
		get
		{
			// Read from a bool pref that defaults to false when unset.
			return TactilePlayerPrefs.GetBool("UserIsCheating", false);
		}
		set
		{
			TactilePlayerPrefs.SetBool("UserIsCheating", value);
		}
	}
}
