/*
 * Keeps one user's weekly sign-in record as the second-based timestamps of signed days, the time
 * of the last sign-in and whether the full-week bonus was taken. getWeekSignStates turns that
 * record and a time into eight slot states, first clearing the record when the last sign-in falls
 * in an earlier week. signIn stamps a day, or the bonus at index 7, and grants the matching award
 * from the static eight-entry table. The time last passed to getWeekSignStates is kept in a static
 * field so later refreshes can reuse it.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// One reward: a shop item type and how many of it to grant.
/// </summary>
public class SignData
{
    public ShopItemType itemType;
    public int itemNum;
	
}

public class WeekSignData
{
    /// <summary>
    /// 签到时间
    /// </summary>
    private int lastSignTime;
    /// <summary>
    /// 签到时间戳
    /// </summary>
    private List<int> signTimes;
    /// <summary>
    /// 签到返还配置
    /// </summary>
    public static List<SignData> signAwards;

    /// <summary>
    /// 是否已全勤获得奖励
    /// </summary>
    private bool isFullSignGet;

    /// <summary>
    /// Eight awards: indices 0–6 belong to Monday through Sunday and index 7 is the full-week
    /// bonus.
    /// </summary>
    static WeekSignData()
    {
        List<SignData> awards = new List<SignData>();
        awards.Add(new SignData { itemType = ShopItemType.BuyCoins, itemNum = 8000 });
        awards.Add(new SignData { itemType = ShopItemType.Shield, itemNum = 2 });
        awards.Add(new SignData { itemType = ShopItemType.BuyCoins, itemNum = 6500 });
        awards.Add(new SignData { itemType = ShopItemType.Headstart, itemNum = 2 });
        awards.Add(new SignData { itemType = ShopItemType.BuyCoins, itemNum = 8500 });
        awards.Add(new SignData { itemType = ShopItemType.FinalBlast, itemNum = 2 });
        awards.Add(new SignData { itemType = ShopItemType.BuyCoins, itemNum = 7500 });
        awards.Add(new SignData { itemType = ShopItemType.BuyDiamonds, itemNum = 4 });

        signAwards = awards;
    }

    /// <summary>
    /// The getter creates an empty list on first use, so callers of the property never see null.
    /// </summary>
    [JsonSerializable("signtimes", JsonOption.Simple, typeof(int))]
    public List<int> SignTimes
    {
        get
        {
            if (signTimes == null)
            {
                signTimes = new List<int>();
            }
            return signTimes;
        }
        set { signTimes = value; }
    }

    [JsonSerializable("isfullsignget")]
    public bool IsFullSignGet { get { return isFullSignGet; } set { isFullSignGet = value; } }

    [JsonSerializable("lastsigntime")]
    public int LastSignTime { get { return lastSignTime; } set { lastSignTime = value; } }

    /// <summary>
    /// Fetches the server time and runs getWeekSignStates only for its side effects, which reset a
    /// stale week and store the time; the states are discarded, and nothing happens on a request
    /// error.
    /// </summary>
    public static IEnumerator checkSignStatus(Game game)
    {
        WWW req = null;
        yield return TactileRequest.Run(SdkWorkManager.instance.getServerUrl() + "/getServerTime.do", delegate (WWW request)
        {
            req = request;
        });

        if (req.error == null)
        {
            Hashtable json = (Hashtable)MiniJSON.jsonDecode(req.text);
            DateTime now = UnixTime.UnixTimestampToDateTime((double)json["time"]);

            game.Director.UserSettings.signData.getWeekSignStates(now);
        }


        yield return null;
    }

    /// <summary>
    /// 本周签到情况-total
    /// </summary>
    public SignState[] getWeekSignStates(System.DateTime dt, bool isUseLastTime = false)
    {
        // Stores the time for later calls with isUseLastTime, or replaces dt with the stored time.
        if (!isUseLastTime)
        {
            inTime = dt;
        }
        else
        {
            dt = inTime;
        }
        System.DateTime weekStartDate = WeekStart(dt);  //周起始时间

        System.DateTime signDt = UnixTime.ConvertIntDateTime(lastSignTime);

        // A last sign-in from another week wipes the day stamps and the bonus flag, starting a new
        // week.
        if (!UnixTime.IsInSameWeek(dt, signDt))
        {
            signTimes = new List<int>();
            this.isFullSignGet = false;
        }

        List<System.DateTime> signDts = new List<System.DateTime>();
        for (int i = signTimes.Count - 1; i >= 0; i--)
        {
            signDts.Add(UnixTime.ConvertIntDateTime(signTimes[i]));
        }

        // Slots 0–6 are Monday to Sunday of dt's week; slot 7 is the bonus.
        SignState[] states = new SignState[8];

        int today = (int)dt.DayOfWeek;
        if (today == 0)
        {
            today = 7;
        }


        int signedCount = 0;
        for (int i = 0; i < 7; i++)
        {
            System.DateTime nowDt = weekStartDate.AddDays(i);
            int nowWeekDay = (int)nowDt.DayOfWeek;
            if (nowWeekDay == 0)
            {
                nowWeekDay = 7;
            }

            // Days up to and including today are signed, signable today, or retroactive; later
            // days are noSign.
            if (nowWeekDay <= today)
            {
                bool todaySigned = false;
                for (int j = signDts.Count - 1; j >= 0; j--)
                {
                    // Matches only the day of the month, which is enough while the stamps are
                    // limited to the current week.
                    if (signDts[j].Day == nowDt.Day)
                    {
                        states[i] = SignState.signed;
                        todaySigned = true;
                        ++signedCount;
                        break;
                    }
                }

                if (!todaySigned)
                {
                    if (nowWeekDay == today)
                    {
                        states[i] = SignState.sign;
                    }
                    else
                    {
                        states[i] = SignState.retroactive;
                    }
                }
            }
            else
            {
                states[i] = SignState.noSign;
            }
        }
        // The bonus can be claimed once all seven days are signed, and shows as signed once taken.
        if (!isFullSignGet)
        {
            if (signedCount == 7)
            {
                states[7] = SignState.sign;
            }
            else
            {
                states[7] = SignState.noSign;
            }
        }
        else
        {
            states[7] = SignState.signed;
        }
        
        return states;
    }

    /// <summary>
    /// The week starts on its Monday; Sunday (DayOfWeek 0) is the seventh day of the week that
    /// began six days earlier.
    /// </summary>
    private static System.DateTime WeekStart(System.DateTime dt)
    {
        // Example: a Wednesday has DayOfWeek 3, (3 + 6) % 7 = 2, so it steps back 2 days; a Sunday
        // steps back 6. The time of day is kept.
        return dt.AddDays(-((Convert.ToInt32(dt.DayOfWeek.ToString("d")) + 6) % 7));
    }

    /// <summary>
    /// 签到奖励发放
    /// </summary>
    public void signIn(int dayIndex, Game game)
    {

        // Index 7 is the full-week bonus: it sets the bonus flag instead of signing a day, and is
        // rewarded and saved as the days are.
        if (dayIndex < 7)
        {
            System.DateTime now = System.DateTime.Now;
            DateTime weekStartDate = WeekStart(now);  //周起始时间
            // The stamp is the slot's own date in this week, not the current time, so a
            // retroactive sign marks the missed day.
            System.DateTime signDt = weekStartDate.AddDays(dayIndex);
            lastSignTime = UnixTime.ConvertDateTimeInt(now);
            signTimes.Add(UnixTime.ConvertDateTimeInt(signDt));
        }
        else
        {
            isFullSignGet = true;
        }
        // Coins and diamonds are added directly with no notification; other types are boosts and
        // show a notification with their shop item's icon.
        SignData define = signAwards[dayIndex];

        if (define.itemType == ShopItemType.BuyCoins)
        {
            game.Director.UserSettings.Currency.Coins += define.itemNum;
        }
        else if (define.itemType == ShopItemType.BuyDiamonds)
        {
            game.Director.UserSettings.Currency.Diamonds += define.itemNum;
        }
        else
        {
            game.Director.UserSettings.Boosts.AddAmountFromShopItemType(define.itemType, define.itemNum);
            ShopItem shopItem =game.Director.ConfigurationManager.Config.FindShopItem(define.itemType);
            game.GameMenu.Notification.ShowView<NotificationView>().ShowNotification(string.Format("+{0}", Language.FormatNumber(define.itemNum)),
                                                          string.Empty,
                                                          NotificationView.MessageType.Coins,
                                                          2.0f, shopItem.Icon);
        }

        game.SaveUserSettings();


    }

    /// <summary>
    /// Returns false when any stamp has today's day of the month, true otherwise.
    /// </summary>
    public bool totalHasCanSign()
    {
        List<System.DateTime> signDts = new List<System.DateTime>();
        for (int i = signTimes.Count - 1; i >= 0; i--)
        {
            signDts.Add(UnixTime.ConvertIntDateTime(signTimes[i]));
        }
        System.DateTime nowDt = System.DateTime.Now;
        foreach (System.DateTime s in signDts)
        {
            if (s.Day == nowDt.Day)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Static, so the stored time is shared by every WeekSignData instance.
    /// </summary>
    private static System.DateTime inTime;
}
