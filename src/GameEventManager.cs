/*
 * Relays game events to every OnEvent subscriber. The shorter overloads default the amount to 1
 * and isAbsolute to false. After BindToGame, each drop in the user's coins is reported as a
 * CoinsSpend event.
 */
using UnityEngine;

public class GameEventManager
{
	public delegate void EventHandler (GameEventManager manager, GameEventType gameEvent, int amount, bool isAbsolute);
	public event EventHandler OnEvent;
	
	public void FireEvent (GameEventType eventType)
	{
		FireEvent(eventType, 1);
	}
	
	public void FireEvent (GameEventType eventType, int amount)
	{
		FireEvent(eventType, amount, false);
	}
	
	public void FireEvent (GameEventType eventType, int amount, bool isAbsolute)
	{
		if(OnEvent != null)
		{
			OnEvent(this, eventType, amount, isAbsolute);	
		}
	}
	
	public void BindToGame (Game game)
	{
		game.Director.UserSettings.Currency.CoinsChanged += HandleGameDirectorUserSettingsCurrencyCoinsChanged;
	}

	private void HandleGameDirectorUserSettingsCurrencyCoinsChanged (CurrencyManager obj, int lastCoins, int newCoins)
	{
		// For example, going from 100 to 70 coins gives 30 and fires CoinsSpend with 30. A gain or
		// no change gives zero or less and fires nothing.
		int spentCoins = lastCoins - newCoins;
		
		if(spentCoins > 0)
		{
			FireEvent(GameEventType.CoinsSpend, spentCoins);
		}
	}
}
