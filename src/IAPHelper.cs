/*
 * Wraps the store and the two currencies in coroutines that end with a callback. BuyAppPurchase
 * and RestoreAppPurchases wait on InAppPurchaseManager. The currency purchases check the balance,
 * deduct and save at once, then wait one step before calling back.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The three ways to pay: coins (soft currency), bucks (hard currency) or a store product. The
/// currency paths report success by calling back with null and failure with a reason.
/// </summary>
public static class IAPHelper
{
	public static IEnumerator BuyAppPurchase(GameDirector director, InAppProduct product, Action<InAppPurchaseStatus> callback)
	{
		// Starts as Failed, so a null product is reported as Failed without reaching the store.
		InAppPurchaseStatus result = InAppPurchaseStatus.Failed;
		if (product != null)
		{
			// The error object is dropped; only the status reaches the callback.
			yield return director.InAppPurchaseManager.Purchase(product, delegate(object error, InAppPurchaseStatus status)
			{
				result = status;
			});
		}

		if (callback != null)
		{
			callback(result);
		}
	}

	public static IEnumerator DoSoftCurrencyPurchase(GameDirector director, int price, Action<object> callback)
	{
		CurrencyManager currency = director.UserSettings.Currency;
		object error = null;
		// A balance equal to the price is enough: 50 coins pay a price of 50 and leave 0.
		if (currency.Coins >= price)
		{
			currency.Coins -= price;
			director.UserSettings.Save();
		}
		else
		{
			error = "Not enough coins";
		}

		yield return null;

		if (callback != null)
		{
			callback(error);
		}
	}

	public static IEnumerator DoHardCurrencyPurchase(GameDirector director, int price, Action<object> callback)
	{
		CurrencyManager currency = director.UserSettings.Currency;
		object error = null;
		if (currency.Diamonds >= price)
		{
			currency.Diamonds -= price;
			director.UserSettings.Save();
		}
		else
		{
			error = "Not enough bucks";
		}

		yield return null;

		if (callback != null)
		{
			callback(error);
		}
	}

	public static IEnumerator RestoreAppPurchases(GameDirector director, Action<bool> callback)
	{
		object error = null;
		yield return director.InAppPurchaseManager.RestoreTransactions(delegate(object receivedError)
		{
			error = receivedError;
		});

		if (callback != null)
		{
			// True only when the restore callback gave no error.
			callback(error == null);
		}
	}
}
