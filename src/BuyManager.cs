/*
 * Deducts a price from a CurrencyManager's coins when the balance covers it, and reports success
 * or refusal through a callback.
 */
using System;

public class BuyManager {

	private CurrencyManager currencyManager;

	public BuyManager(CurrencyManager currencyManager)
	{
		this.currencyManager = currencyManager;
	}

	public void TryBuy(int price, Action<bool> callback)
	{
		if (price > currencyManager.Coins)
		{
			callback(false);
		}
		else
		{
			// CoinsChanged fires here, before callback(true) runs. A price equal to the balance is
			// accepted and leaves zero.
			currencyManager.Coins -= price;
			callback(true);
		}
	}
}
