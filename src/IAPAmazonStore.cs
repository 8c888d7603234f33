/*
 * Implements the IIAP store interface on top of the Amazon in-app purchasing plugin. The request
 * and purchase coroutines subscribe to static AmazonIAPManager events, start the request, poll
 * every frame until a handler sets a flag, unsubscribe, and report through the caller's callback.
 * Handlers attached for the object's lifetime forward two kinds of receipt through
 * purchaseSuccessfulEvent: entitled, non-revoked receipts from purchase-update responses, and
 * successful purchases of products cached by RequestProductData.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IAPAmazonStore : IIAP
{
	public IAPAmazonStore()
	{
		AmazonIAPManager.onSdkAvailableEvent					+= OnSdkAvailableHandler;
		AmazonIAPManager.purchaseUpdatesRequestSuccessfulEvent	+= PurchaseUpdatesRequestSuccessfulHandler;
		AmazonIAPManager.purchaseUpdatesRequestFailedEvent		+= PurchaseUpdatesRequestFailedHandler;
		AmazonIAPManager.purchaseSuccessfulEvent				+= PurchaseSuccessfulHandler;
	}
	~IAPAmazonStore()
	{
		AmazonIAPManager.onSdkAvailableEvent					-= OnSdkAvailableHandler;
		AmazonIAPManager.purchaseUpdatesRequestSuccessfulEvent	-= PurchaseUpdatesRequestSuccessfulHandler;
		AmazonIAPManager.purchaseUpdatesRequestFailedEvent		-= PurchaseUpdatesRequestFailedHandler;
		AmazonIAPManager.purchaseSuccessfulEvent				-= PurchaseSuccessfulHandler;
	}
	
	/// <summary>
	/// Always true, like InAppPurchasesEnabled, so the guards at the top of each coroutine never
	/// end it early.
	/// </summary>
	public bool IsInitialized()
	{
		return true;
	}
	
	public bool InAppPurchasesEnabled()
	{
		return true;
	}
	
	// products
	private List<InAppProduct>	cachedProducts;
	
	/// <summary>
	/// The error passed to callback is null on success or a fixed message on failure. Only a
	/// successful request replaces cachedProducts with productsToRequest.
	/// </summary>
	public IEnumerator RequestProductData(List<InAppProduct> productsToRequest, System.Action<object> callback)
	{
		if(!this.IsInitialized()) yield break;
		if(!this.InAppPurchasesEnabled()) yield break;

        bool callbackReceived = false;
		List<AmazonItem> products = new List<AmazonItem>();
		string error = null;
		
		
		System.Action<List<string>, List<AmazonItem>> itemDataRequestFinishedHandler = delegate(List<string> unavailableProductIds, List<AmazonItem> receivedProducts) 
		{
			foreach(AmazonItem product in receivedProducts)
			{
			}

			foreach (string unavailableID in unavailableProductIds)
			{
			}
		
			// The received list replaces the local one. Unavailable ids are simply absent from it.
			products = receivedProducts;
			callbackReceived = true;
		};

		System.Action itemDataRequestFailedHandler = delegate() 
		{
			callbackReceived = true;
			error = "Failed to request item data";
		};
		
		AmazonIAPManager.itemDataRequestFinishedEvent	+= itemDataRequestFinishedHandler;
		AmazonIAPManager.itemDataRequestFailedEvent		+= itemDataRequestFailedHandler;
		
		List<string> identifiers = new List<string>();
		foreach(InAppProduct p in productsToRequest)
		{
			identifiers.Add(p.Identifier);
		}
		AmazonIAP.initiateItemDataRequest(identifiers.ToArray());
		
		while (!callbackReceived)
		{
			yield return null;
		} 
		
		AmazonIAPManager.itemDataRequestFinishedEvent	-= itemDataRequestFinishedHandler;
		AmazonIAPManager.itemDataRequestFailedEvent		-= itemDataRequestFailedHandler;
		
		if(error == null)
		{
			// Matches returned skus against the requested identifiers, so products Amazon did not
			// return keep whatever StoreInfo they had. Amazon supplies only a formatted price
			// string, so price, currency code and currency symbol are left empty.
			foreach(AmazonItem p in products)
			{
				foreach(InAppProduct p2 in productsToRequest)
				{
					if(p2.Identifier == p.sku)
					{
						p2.StoreInfo = new InAppProductStoreInfo{identifier = p.sku, title = p.title, description = p.description, price = string.Empty, formattedPrice = p.price, currencyCode = string.Empty, currencySymbol = string.Empty};
					}
				}
			}
			cachedProducts = productsToRequest;
		}

		callback(error);
	}
	
	public System.Collections.IEnumerator RestoreTransactions(System.Action<object> callback)
	{
		if(!this.IsInitialized()) yield break;
		if(!this.InAppPurchasesEnabled()) yield break;

		// No Amazon request is made here. The callback receives null after one frame.
		yield return null;
		callback(null);
	}
	
	public System.Collections.IEnumerator Purchase(InAppProduct product, System.Action<object, string, InAppPurchaseStatus> callback)
	{
		if(!this.IsInitialized()) yield break;
		if(!this.InAppPurchasesEnabled()) yield break;

		bool callbackReceived = false;
		
		AmazonReceipt receipt = null;
		// Starts as Failed, so only the success handler can change the reported status.
		InAppPurchaseStatus status = InAppPurchaseStatus.Failed;
		object error = null;
		
		System.Action<string> purchaseFailedHandler = delegate(string receivedError) 
		{
			callbackReceived = true;
			status = InAppPurchaseStatus.Failed;
			error = receivedError;
		};
		System.Action<AmazonReceipt> purchaseSuccessfulHandler = delegate(AmazonReceipt receivedReceipt) 
		{
			callbackReceived = true;
			receipt = receivedReceipt;
			status = InAppPurchaseStatus.Succeeded;
		};
		
		AmazonIAPManager.purchaseFailedEvent		+= purchaseFailedHandler;
		// The constructor's PurchaseSuccessfulHandler is subscribed to the same event. A
		// successful purchase therefore also raises purchaseSuccessfulEvent when the product is in
		// the cache.
		AmazonIAPManager.purchaseSuccessfulEvent	+= purchaseSuccessfulHandler;
		
		AmazonIAP.initiatePurchaseRequest(product.Identifier);
		
		while (!callbackReceived)
		{
			yield return null;
		}

		AmazonIAPManager.purchaseFailedEvent		-= purchaseFailedHandler;
		AmazonIAPManager.purchaseSuccessfulEvent	-= purchaseSuccessfulHandler;
		// The callback receives the error (null on success), the receipt token or null, and the
		// status.
		callback(error, receipt != null ? receipt.token : null, status);
	}

	// events
	private void OnSdkAvailableHandler(bool isDebugMode)
	{
	}
	
	private void PurchaseUpdatesRequestSuccessfulHandler(List<string> revokedSkus, List<AmazonReceipt> receipts)
	{
		foreach(AmazonReceipt receipt in receipts)
		{
			// Receipts whose sku is listed as revoked are skipped. Of the rest, only receipts of
			// type ENTITLED are forwarded.
			if(revokedSkus.IndexOf(receipt.sku) == -1)
			{
				string type = receipt.type;
				if(type == "ENTITLED")
				{
					this.EmitPurchaseSuccessfulEvent(receipt);
				}
			}
		}
	}
	
	private void PurchaseUpdatesRequestFailedHandler()
	{
	}
	
	/// <summary>
	/// Linear search over the list from the last successful RequestProductData call. Returns null
	/// when no identifier matches.
	/// </summary>
	private InAppProduct GetProductForProductId(string productID)
	{
		foreach(InAppProduct product in this.cachedProducts)
		{
			if(product.Identifier == productID)
			{
				return product;
			}
		}
		return null;
	}

	private void EmitPurchaseSuccessfulEvent(AmazonReceipt receipt)
	{
		if(this.purchaseSuccessfulEvent != null)
		{
			// The event arguments are the sku, the receipt token and the receipt itself.
			this.purchaseSuccessfulEvent(receipt.sku, receipt.token, receipt);
		}
	}
	
	private void PurchaseSuccessfulHandler(AmazonReceipt receipt)
	{
		// A purchase of a product that is not in the cache raises no event.
		InAppProduct product = this.GetProductForProductId(receipt.sku);
		if(product != null)
		{
			this.EmitPurchaseSuccessfulEvent(receipt);
		}
	}

	public event System.Action<string, string, object> purchaseSuccessfulEvent;
	public event System.Action<string, string> purchaseRefundedEvent;
}
