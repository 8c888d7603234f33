// Stand-in for Prime31 Amazon IAP (AmazonIAP, AmazonIAPManager, AmazonItem, AmazonReceipt): item data without prices; purchases answer unpaid (purchaseFailedEvent) unless a test sets AnswerPaid.
using System;
using System.Collections.Generic;

public class AmazonItem
{
	public string sku;
	public string title;
	public string description;
	public string price;
}

public class AmazonReceipt
{
	public string sku;
	public string type;
	public string token;
}

public class AmazonIAPManager
{
	public static event Action<bool> onSdkAvailableEvent;
	public static event Action<List<string>, List<AmazonItem>> itemDataRequestFinishedEvent;
	public static event Action itemDataRequestFailedEvent;
	public static event Action<AmazonReceipt> purchaseSuccessfulEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<List<string>, List<AmazonReceipt>> purchaseUpdatesRequestSuccessfulEvent;
	public static event Action purchaseUpdatesRequestFailedEvent;

	internal static void ItemDataFinished(List<string> unavailableSkus, List<AmazonItem> items)
	{
		if (itemDataRequestFinishedEvent != null)
		{
			itemDataRequestFinishedEvent(unavailableSkus, items);
		}
	}

	internal static void PurchaseAnswered(AmazonReceipt receipt)
	{
		if (receipt != null && purchaseSuccessfulEvent != null)
		{
			purchaseSuccessfulEvent(receipt);
		}
		else if (receipt == null && purchaseFailedEvent != null)
		{
			purchaseFailedEvent("FAILED");
		}
	}
}

public class AmazonIAP
{
	public static bool AnswerPaid;
	public static readonly List<string> PurchaseRequests = new List<string>();

	public static void initiateItemDataRequest(string[] items)
	{
		var found = new List<AmazonItem>();
		foreach (string sku in items)
		{
			found.Add(new AmazonItem { sku = sku, title = sku, description = string.Empty, price = string.Empty });
		}
		// The finished event fires before this returns, and every sku is listed as available. The
		// real plugin answers later, from the store, through its manager.
		AmazonIAPManager.ItemDataFinished(new List<string>(), found);
	}

	public static void initiatePurchaseRequest(string sku)
	{
		PurchaseRequests.Add(sku);
		AmazonReceipt receipt = null;
		if (AnswerPaid)
		{
			receipt = new AmazonReceipt { sku = sku, type = "CONSUMABLE", token = Guid.NewGuid().ToString("N") };
		}
		// The purchase answer also comes before this call returns.
		AmazonIAPManager.PurchaseAnswered(receipt);
	}
}
