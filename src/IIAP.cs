/*
 * Internal in-app purchase contract: requesting products, restoring and purchasing are IEnumerator
 * coroutines that answer through callbacks, while successful and refunded purchases arrive as
 * events carrying string pairs.
 */
using System.Collections.Generic;

internal interface IIAP
{
	event System.Action<string,string,object> purchaseSuccessfulEvent;


	event System.Action<string,string> purchaseRefundedEvent;

	bool IsInitialized();

	bool InAppPurchasesEnabled();

	System.Collections.IEnumerator RequestProductData( List<InAppProduct> productsToRequest, System.Action<object> callback );

	System.Collections.IEnumerator RestoreTransactions( System.Action<object> callback );

	// call back: receipt data, error message, status
	System.Collections.IEnumerator Purchase( InAppProduct product, System.Action<object, string, InAppPurchaseStatus> callback );
}
