/*
 * Holds push-promotion settings that are read and written through JsonSerializable attributes: two
 * flags, a delay in minutes, a rate that starts at 100, and seven string-to-string maps, one per
 * push window. getPushedItemName picks the map for a GamePushView.PushWindow value. It passes that
 * map, with a caller-supplied map of keys to item-id lists, to getRandomItem. getRandomItem
 * chooses one random key, splits its value on '|', and returns "key:item" for the first item found
 * in the caller's lists. An empty string means nothing matched, or the window is not one of the
 * seven.
 */
using System.Collections.Generic;
using UnityEngine;

public class GamePushSettings{
	
	private bool gamePushEnabled;
	private bool showBuyEnabled;
	private int delayTimeInMin;
	/// <summary>
	/// Serialized under the key "rate", so a stored value replaces this default of 100.
	/// </summary>
	private int pushRate = 100;
	
	
	/// <summary>
	/// All seven maps start empty, so a fresh instance never hands getRandomItem a null map.
	/// </summary>
	public GamePushSettings()
	{
		allShopPushedItems = new Dictionary<string, string>();
		charactersPushedItems = new Dictionary<string, string>();
		boardsPushedItems = new Dictionary<string, string>();
		activityPushedItems = new Dictionary<string, string>();
		dailyEventsPushedItems = new Dictionary<string, string>();
		leaguePushedItems = new Dictionary<string, string>();
		continueViewItems = new Dictionary<string, string>();
	}
	
    [JsonSerializable("GamePushEnabled")]
	public bool GamePushEnabled
	{
		get { return gamePushEnabled; }
		set { gamePushEnabled = value; }
	}
	
    [JsonSerializable("ShowBuyEnabled")]
	public bool ShowBuyEnabled
	{
		get { return showBuyEnabled; }
		set { showBuyEnabled = value; }
	}
	
    [JsonSerializable("DelayTimeInMin")]
	public int DelayTimeInMin
	{
        get { return delayTimeInMin; }
        set { delayTimeInMin = value; }
    }
	
    [JsonSerializable("rate")]
	public int PushRate
	{
        get { return pushRate; }
        set { pushRate = value; }
    }
	
	[JsonSerializable("allShopPushedItems", JsonOption.Container, typeof(string))]
	public Dictionary<string, string> allShopPushedItems { get; set; }
	
	[JsonSerializable("charactersPushedItems", JsonOption.Container, typeof(string))]
	public Dictionary<string, string> charactersPushedItems { get; set; }
	
	[JsonSerializable("boardsPushedItems", JsonOption.Container, typeof(string))]
	public Dictionary<string, string> boardsPushedItems { get; set; }
	
	[JsonSerializable("activityPushedItems", JsonOption.Container, typeof(string))]
	public Dictionary<string, string> activityPushedItems { get; set; }
	
	[JsonSerializable("dailyEventsPushedItems", JsonOption.Container, typeof(string))]
	public Dictionary<string, string> dailyEventsPushedItems { get; set; }
	
	[JsonSerializable("leaguePushedItems", JsonOption.Container, typeof(string))]
	public Dictionary<string, string> leaguePushedItems { get; set; }
	
	[JsonSerializable("continueViewItems", JsonOption.Container, typeof(string))]
	public Dictionary<string, string> continueViewItems { get; set; }
	
	
	/// <summary>
	/// Only one random key of dic is tried per call. If none of that key's items appear in
	/// dicRemovedHave, the result is empty even when other keys could match.
	/// </summary>
	private string getRandomItem(Dictionary<string, string> dic, Dictionary<string, List<string>> dicRemovedHave)
	{
		if(dic != null && dic.Keys.Count > 0)
		{
			// The maximum of the int overload of Random.Range is exclusive. With 3 keys, index is
			// 0, 1 or 2.
			int index = Random.Range(0, dic.Keys.Count);
			
			// Keys are copied into a list because a Dictionary has no positional access. The list
			// has the same count as the one used to draw index.
			List<string> allItemList = new List<string>();
			foreach(KeyValuePair<string, string> kvp in dic)
			{
				allItemList.Add(kvp.Key);
			}

			if(allItemList.Count > 0)
			{
				string itemId = allItemList[index];
				string itemStr;
				dic.TryGetValue(itemId, out itemStr);
				if(itemStr != null && itemStr != string.Empty)
				{
					// For example, "a|b|c" gives ["a","b","c"], and the items are tried in that
					// order.
					string[] itemList = itemStr.Split('|');
					if(itemList != null)
					{
						for(int i = 0; i < itemList.Length; i++)
						{
							if(itemList[i] != null)
							{
								//check if is in the have item
								foreach(KeyValuePair<string, List<string>> kvp in dicRemovedHave)
								{
									if(kvp.Value.Contains(itemList[i]))
									{
										return kvp.Key + ":" + itemList[i];
									}
								}
							}
						}
					}
				}
			}
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// Each of the seven windows maps to its own dictionary. Any other window value falls through
	/// to an empty string.
	/// </summary>
	public string getPushedItemName(GamePushView.PushWindow ePushWindow, Dictionary<string, List<string>> dic)
	{
		if(ePushWindow == GamePushView.PushWindow.openAllShop)
		{
			return getRandomItem(allShopPushedItems, dic);
		}
		else if(ePushWindow == GamePushView.PushWindow.openCharacters)
		{
			return getRandomItem(charactersPushedItems, dic);
		}
		else if(ePushWindow == GamePushView.PushWindow.openBoards)
		{
			return getRandomItem(boardsPushedItems, dic);
		}
		else if(ePushWindow == GamePushView.PushWindow.openActivity)
		{
			return getRandomItem(activityPushedItems, dic);
		}
		else if(ePushWindow == GamePushView.PushWindow.openDailyEvents)
		{
			return getRandomItem(dailyEventsPushedItems, dic);
		}
		else if(ePushWindow == GamePushView.PushWindow.openLeague)
		{
			return getRandomItem(leaguePushedItems, dic);
		}
		else if(ePushWindow == GamePushView.PushWindow.openContinueView)
		{
			return getRandomItem(continueViewItems, dic);
		}		
		
		return string.Empty;
	}
}
