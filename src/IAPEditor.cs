/*
 * Implements IIAP without a store. It always reports itself initialized and enabled, answers
 * product and restore requests with a null result one step later, and resolves each purchase after
 * one step, as Cancelled unless AnswerPaid is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The store used where no platform store exists. No payment can be made, so every purchase
/// answers Cancelled through the purchase callback; only a test may set AnswerPaid.
/// </summary>
public class IAPEditor : IIAP
{
	public static bool AnswerPaid;

	public delegate IEnumerator MessageBoxRunner(string title, string text, string button0Text, string button1Text, Action<object> callback);

	private readonly MessageBoxRunner messageBoxRunner;
	/// <summary>
	/// Counts paid purchases to build transaction identifiers: "editor.1", then "editor.2", and so
	/// on.
	/// </summary>
	private int transactionCounter;

	public event Action<string, string, object> purchaseSuccessfulEvent;

	public event Action<string, string> purchaseRefundedEvent;

	public IAPEditor(MessageBoxRunner messageBoxRunner)
	{
		this.messageBoxRunner = messageBoxRunner;
	}

	public bool IsInitialized()
	{
		return true;
	}

	public bool InAppPurchasesEnabled()
	{
		return true;
	}

	public IEnumerator RequestProductData(List<InAppProduct> productsToRequest, Action<object> callback)
	{
		// The yield makes the callback run on a later step than the one that starts the request.
		yield return null;
		callback(null);
	}

	public IEnumerator RestoreTransactions(Action<object> callback)
	{
		yield return null;
		callback(null);
	}

	public IEnumerator Purchase(InAppProduct product, Action<object, string, InAppPurchaseStatus> callback)
	{
		yield return null;

		if (!AnswerPaid)
		{
			callback("Purchase cancelled", null, InAppPurchaseStatus.Cancelled);
			yield break;
		}

		string transactionIdentifier = "editor." + (++transactionCounter);
		if (purchaseSuccessfulEvent != null)
		{
			// The success event fires before the callback, with a receipt whose sku is the product
			// identifier and whose token is the transaction identifier.
			purchaseSuccessfulEvent(product.Identifier, transactionIdentifier, new AmazonReceipt { sku = product.Identifier, type = "CONSUMABLE", token = transactionIdentifier });
		}
		callback(null, transactionIdentifier, InAppPurchaseStatus.Succeeded);
	}
}
