/*
 * A MonoBehaviour for one slot of the weekly sign-in grid, showing its reward icon and count and
 * switching between its sign, re-sign and check objects as the sign state changes. Also holds
 * UnixTime, which converts between DateTime and integer timestamps against the 1970 epoch shifted
 * to local time, and tests whether two dates fall in the same Monday-based week.
 */
using UnityEngine;
using System;

public class SignItem : MonoBehaviour {
    public GameObject signBtn;
    public GameObject reSignBtn;
    public GameObject checkObj;
	
    public UISprite weekDay;
    public UISprite icon;
    public UILabel label;

    /// <summary>
    /// Index into WeekSignData.signAwards and the state array, from 0 to 7, where 7 is the
    /// full-week bonus slot.
    /// </summary>
    public int dayIndex;
    private GameMenu _gameMenu;

    public void initItem(GameMenu gameMenu)
    {
        this._gameMenu = gameMenu;
        // Boosts take their icon from the configured shop item of the same type; coins and
        // diamonds use fixed sprites.
        SignData award = WeekSignData.signAwards[dayIndex];
        if (award.itemType != ShopItemType.BuyCoins && award.itemType != ShopItemType.BuyDiamonds)
        {
            ShopItem shopItem = gameMenu.Game.Director.ConfigurationManager.Config.FindShopItem(award.itemType);
		    icon.spriteName = shopItem.Icon;
        }
        else if (award.itemType == ShopItemType.BuyCoins)
        {
			icon.spriteName="gui_currency_coins_3";
        }
        else if (award.itemType == ShopItemType.BuyDiamonds)
        {
            icon.spriteName = "gui_icon_bucks_shop";
        }

        label.text = award.itemNum.ToString();
        // Both buttons carry the slot index, which SignInView casts back to int from the event
        // payload.
        signBtn.GetComponent<UIButtonSimple>().payload = dayIndex;
        reSignBtn.GetComponent<UIButtonSimple>().payload = dayIndex;
        // All three objects stay hidden until init receives the states.
        signBtn.SetActive(false);
        reSignBtn.SetActive(false);
        checkObj.SetActive(false);

    }

    void Start()
    {

    }

    void Update()
    {
    }

    /// <summary>
    /// Shows exactly one object for signed, retroactive and the remaining sign state, and none for
    /// noSign.
    /// </summary>
    public void init(SignState[] signStates)
    {
        SignState state = signStates[dayIndex];

        if (state == SignState.noSign)
        {
            signBtn.SetActive(false);
            reSignBtn.SetActive(false);
            checkObj.SetActive(false);
        }
        else if (state == SignState.retroactive)
        {
            signBtn.SetActive(false);
            reSignBtn.SetActive(true);
            checkObj.SetActive(false);
        }
        else if (state == SignState.signed)
        {
            signBtn.SetActive(false);
            reSignBtn.SetActive(false);
            checkObj.SetActive(true);

        }
        else
        {
            // Reached for SignState.sign, the day that can be signed now.
            signBtn.SetActive(true);
            reSignBtn.SetActive(false);
            checkObj.SetActive(false);
        }
    }

}

class UnixTime
{
	/// <summary>
	/// [只支持INT转换]
	/// 时间戳转为C#格式时间
	/// </summary>
	/// <param name="d">Unix时间戳格式</param>
	/// <returns>C#格式时间</returns>
	public static DateTime ConvertIntDateTime(int d)
	{
		DateTime time = DateTime.MinValue;
		// Treats d as whole seconds since the epoch passed through the current time zone's
		// ToLocalTime; ConvertDateTimeInt is its inverse.
		time = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1)).AddSeconds(d);
		return time;
	}

	/// <summary>
	/// [支持所有时间类型转换]
	/// 时间戳转为C#格式时间
	/// </summary>
	/// <param name="timestamp">Unix时间戳格式</param>
	/// <returns>C#格式时间</returns>
	public static DateTime UnixTimestampToDateTime(double timestamp)
	{
		DateTime time = DateTime.MinValue;
		// Unlike ConvertIntDateTime this adds milliseconds, so a server value of 1500 moves the
		// epoch by 1.5 seconds.
		time = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1)).AddMilliseconds(timestamp);
		return time;
	}


	

	/// <summary>
	/// DateTime时间格式转换为Unix时间戳格式
	/// </summary>
	/// <param name="time"> DateTime时间格式</param>
	/// <returns>Unix时间戳格式</returns>
	public static int ConvertDateTimeInt(System.DateTime time)
	{
		double intResult = 0;
		System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
		intResult = (time - startTime).TotalSeconds;
		// Convert.ToInt32 rounds to the nearest integer and throws OverflowException when the
		// value is outside the int range.
		return Convert.ToInt32(intResult);
	}

	/// <summary>
	/// 获取当前本地时间，到秒
	/// </summary>
	/// <returns>1348990579</returns>
	public static int getNowTimeInt()
	{
		return ConvertDateTimeInt(DateTime.Now);
	}

	/// <summary>
	/// 是否是同一周
	/// </summary>
	public static bool IsInSameWeek(DateTime dtmS, DateTime dtmE)
	{
		// Swaps the arguments when needed so dtmE is the later date; only calendar dates are
		// compared.
		if (DateTime.Compare(dtmS, dtmE) > 0)
		{
			DateTime dtmTemp = dtmE;
			dtmE = dtmS;
			dtmS = dtmTemp;
		}
		TimeSpan tms = dtmE.Date - dtmS.Date;
		double totalDays = tms.TotalDays;
		// The later date's weekday, with Sunday counted as 7, is how many days of its week have
		// passed.
		int dayOfWeek = Convert.ToInt32(dtmE.DayOfWeek);
		if (dayOfWeek == 0)
		{
			dayOfWeek = 7;
		}
		// Example: a later Wednesday (3) and an earlier Monday are 2 days apart, same week; the
		// Sunday before is 3 days back, so 3 >= 3 gives a different week.
		if (totalDays >= 7 || totalDays >= dayOfWeek)
		{
			return false;
		}
		return true;
	}
}
