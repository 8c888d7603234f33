/*
 * Holds league state as static fields shared across the game and fetches it from the game server.
 * Each request posts the SDK user name through a pooled fiber running TactileRequest; the
 * callbacks decode the JSON reply into the statics. getRankCallback rebuilds the top-five table,
 * award icons, medal, per-league rows and opening hours, then fires resetLeagueInfo so listeners
 * can redraw. getAwardCallback and checkLeagueOpen report through their own delegates.
 */
using System;
using System.Collections;

using UnityEngine;
using Fibers;

public static class League
{
	public delegate void getAwardCallBackFunc(string status,string type,string num);
	public static getAwardCallBackFunc getAwardCallBack;
	public delegate void resetLeagueInfoFunc();
	public static resetLeagueInfoFunc resetLeagueInfo;
	public delegate void checkLeagueStateCallbackFunc(string state);
	public static checkLeagueStateCallbackFunc checkLeagueStateCallback;
	/// <summary>
	/// Top-five player names and scores, filled in list order by getRankCallback and emptied by
	/// resetInfo.
	/// </summary>
	public static string[] name = new string[5]{"","","","",""};
	public static string[] score = new string[5]{"","","","",""};

	/// <summary>
	/// In each league row, index 0 is the entry-requirement text and indexes 1 to 6 are reward
	/// amounts; getRankCallback overwrites both from the server.
	/// </summary>
	public static string[] league1 = new string[7]{"无分数要求","5","3","10000","5000","3000","1000"};
	public static string[] league2 = new string[7]{"参赛需5,000分","10","7","4","12000","7000","2000"};
	public static string[] league3 = new string[7]{"参赛需100,000分","15","9","5","15000","8000","5000"};
	public static string[] league4 = new string[7]{"参赛需300,000分","25","16","10","5","10000","8000"};
	public static string[][] leagues = new string[][]{league1,league2,league3,league4};

	/// <summary>
	/// Reward icon names, where slot l pairs with amount l + 1 in the matching league row.
	/// </summary>
	public static string[] awardNodeName1 = new string[6]{"gui_icon_bucks_shop","gui_icon_bucks_shop","gui_currency_coins_1","gui_currency_coins_1","gui_currency_coins_1","gui_currency_coins_1"};
	public static string[] awardNodeName2 = new string[6]{"gui_icon_bucks_shop","gui_icon_bucks_shop","gui_icon_bucks_shop","gui_currency_coins_1","gui_currency_coins_1","gui_currency_coins_1"};
	public static string[] awardNodeName3 = new string[6]{"gui_icon_bucks_shop","gui_icon_bucks_shop","gui_icon_bucks_shop","gui_currency_coins_1","gui_currency_coins_1","gui_currency_coins_1"};
	public static string[] awardNodeName4 = new string[6]{"gui_icon_bucks_shop","gui_icon_bucks_shop","gui_icon_bucks_shop","gui_icon_bucks_shop","gui_currency_coins_1","gui_currency_coins_1"};
	public static string[][] awardNodeNames = new string[][]{awardNodeName1,awardNodeName2,awardNodeName3,awardNodeName4};

	public static string userRank = "0";
	public static string topScore = "0";
	public static string medalsName = "medals_badge";
	public static bool canReceive = false;


	public static int rankType = 1;
	public static string[] awardNames = new string[5]{"gui_currency_soft","gui_currency_soft","gui_currency_soft","gui_currency_soft","gui_currency_soft"};

	public static string leagueTime = "每日9:00开启--22:00结算";

	public static string startTime = "9:00";
	public static string endTime = "22:00";
	public static bool isLeagueOpen = false;

	public static bool isConnect = false;
	/// <summary>
	/// Empties the top-five table and resets every award icon to the soft-currency icon; the league
	/// rows and medal are left untouched.
	/// </summary>
	public static void resetInfo()
	{
		for(int i = 0;i<name.Length;i++)
		{
			name[i] = string.Empty;

		}
		for(int i = 0;i<score.Length;i++)
		{
			score[i] = string.Empty;

		}

		for(int i = 0;i<awardNames.Length;i++)
		{
			awardNames[i] ="gui_currency_soft";
		}

	}
	public static void  sendNewScore(int score)
	{
		// Scores are only submitted while an earlier getRank reply has marked the league open.
		if(isLeagueOpen == false)
		{
			return;
		}
		string tempUrl = SdkWorkManager.instance.getServerUrl() + "/submitScore.do";
		WWWForm fm = new WWWForm();
		fm.AddField("uId", SdkWorkManager.instance.getSdkUserName());
		fm.AddField("score", score);

		FiberCtrl.Pool.Run(TactileRequest.Run(tempUrl,fm, sendNewScoreCallback), false);

	}
	public static void sendNewScoreCallback(WWW request)
	{

	}

	public static string awardStatus = "1";
	public static string awardNumber = "1";
	public static string awardType = "5";
	public static void getRank()
	{
		string tempUrl = SdkWorkManager.instance.getServerUrl() + "/getRank.do";
		WWWForm fm = new WWWForm();

		fm.AddField("uId", SdkWorkManager.instance.getSdkUserName());

		FiberCtrl.Pool.Run(TactileRequest.Run(tempUrl,fm,getRankCallback), false);
	}
	public static void getRankCallback(WWW request)
	{

		// On a transport error nothing is reset, so the previous table stays in place.
		if (request.error != null)
		{
			return;
		}

		resetInfo();

		isConnect = true;

		Hashtable ht = (Hashtable)MiniJSON.jsonDecode(request.text);

		if (ht == null)
		{
			return;
		}
		Hashtable result = (Hashtable)ht["result"];

		// Values arrive as JSON strings: type is parsed to an int and canReceive is unboxed as a
		// bool, so a reply using other types throws here.
		userRank = (string)result["myPos"];

		rankType = Convert.ToInt32((string)result["type"]);

		topScore = (string)result["topScore"];
		canReceive = (bool)result["canReceive"];

		ArrayList rankList = (ArrayList)result["rank"];
		// At most five entries are copied; with a shorter list, the remaining slots stay empty
		// from resetInfo.
		for (int i = 0; i < rankList.Count && i < 5; i++)
		{
			Hashtable entry = (Hashtable)rankList[i];
			name[i] = (string)entry["name"];
			score[i] = Convert.ToString(entry["score"]);
		}

		// A type outside 1 to 4 keeps the soft-currency icons set by resetInfo.
		switch(rankType)
		{
		case 1:
			awardNames[0] = "gui_icon_bucks_shop";
			awardNames[1] = "gui_icon_bucks_shop";
			awardNames[2] = "gui_currency_coins_1";
			awardNames[3] = "gui_currency_coins_1";
			awardNames[4] = "gui_currency_coins_1";
			break;
		case 2:
			awardNames[0] = "gui_icon_bucks_shop";
			awardNames[1] = "gui_icon_bucks_shop";
			awardNames[2] = "gui_icon_bucks_shop";
			awardNames[3] = "gui_currency_coins_1";
			awardNames[4] = "gui_currency_coins_1";
			break;
		case 3:
			awardNames[0] = "gui_icon_bucks_shop";
			awardNames[1] = "gui_icon_bucks_shop";
			awardNames[2] = "gui_icon_bucks_shop";
			awardNames[3] = "gui_currency_coins_1";
			awardNames[4] = "gui_currency_coins_1";
			break;
		case 4:
			awardNames[0] = "gui_icon_bucks_shop";
			awardNames[1] = "gui_icon_bucks_shop";
			awardNames[2] = "gui_icon_bucks_shop";
			awardNames[3] = "gui_icon_bucks_shop";
			awardNames[4] = "gui_currency_coins_1";
			break;
		}
		// Ranks 1 to 5 pick a medal by position; any other rank, including "0", falls back to the
		// plain badge.
		switch (userRank)
        {
            case "5":
                medalsName = "medals_Iron";
                break;
            case "4":
                medalsName = "medals_Wood";
                break;
            case "3":
                medalsName = "medals_bronce";
                break;
            case "2":
                medalsName = "medals_silver";
                break;
            case "1":
                medalsName = "medals_gold";
                break;
            default:
                medalsName = "medals_badge";
                break;
        }
		string awardsText = (string)result["awards"];
        if (!string.IsNullOrEmpty(awardsText))
        {
            // Leagues are separated by ';', rewards by ',' and each reward is written as
            // type-amount. For "5-10,4-3000", league 0 gets amount "10" with the bucks icon in
            // slot 0 and "3000" with the coins icon in slot 1. Other types update only the amount,
            // and pieces without exactly one '-' are skipped. The loops stop after six rewards and
            // four leagues.
            string[] leagueAwards = awardsText.Split(';');
            for (int j = 0; j < leagueAwards.Length; j++)
            {
                string[] rewards = leagueAwards[j].Split(',');
                for (int l = 0; l < rewards.Length; l++)
                {
                    string[] typeAndAmount = rewards[l].Split('-');
                    if (typeAndAmount.Length == 2)
                    {
                        leagues[j][l + 1] = typeAndAmount[1];
                        switch (typeAndAmount[0])
                        {
                            case "4":
                                awardNodeNames[j][l] = "gui_currency_coins_1";
                                break;
                            case "5":
                                awardNodeNames[j][l] = "gui_icon_bucks_shop";
                                break;

                        }
                    }
                    if (l >= 5)
                    {
                        break;
                    }
                }
                if (j >= 3)
                {
                    break;
                }
            }
        }

        string stepsText = (string)result["steps"];

        if (!string.IsNullOrEmpty(stepsText))
        {
            // One comma-separated threshold per league, in order; "0" uses the no-requirement
            // text, and any other value is inserted as sent.
            string[] thresholds = stepsText.Split(',');
            int leagueIndex = 0;
            foreach (string threshold in thresholds)
            {
                string requirementText;
                if (threshold == "0")
                {
                    requirementText = "无分数要求";
                }
                else
                {

                    requirementText = string.Format("参赛需{0}分", threshold);
                }
                leagues[leagueIndex][0] = requirementText;
                leagueIndex++;
                if (leagueIndex > 4)
                {
                    break;
                }
            }
        }

        string leagueTimeText = (string)result["leagueTime"];
        if (string.IsNullOrEmpty(leagueTimeText) == false)
        {
            // Expects "start-end", as in "9:00-22:00"; any other shape keeps the previous hours.
            string[] timeParts = leagueTimeText.Split('-');
            if (timeParts.Length == 2)
            {
                startTime = timeParts[0];
                endTime = timeParts[1];
                leagueTime = string.Format("每日{0}开启--{1}结算", timeParts[0], timeParts[1]);
            }
        }


        string isLeagueOpenText = (string)result["isLeagueOpen"];
        // This only ever sets the flag to true, and only when opening hours were also sent; an
        // earlier true stays in place.
        if(string.IsNullOrEmpty(leagueTimeText) == false && isLeagueOpenText == "true")
        {
            isLeagueOpen = true;
        }
        
		if(resetLeagueInfo != null)
		{
			resetLeagueInfo();
		}

	}
	public static void getAward()
	{
		string tempUrl = SdkWorkManager.instance.getServerUrl() + "/receiveRankAward.do";
		WWWForm fm = new WWWForm();
		fm.AddField("uId", SdkWorkManager.instance.getSdkUserName());
		FiberCtrl.Pool.Run(TactileRequest.Run(tempUrl,fm, getAwardCallback), false);
	}
	public static void getAwardCallback(WWW request)
	{
		if (request.error != null)
		{
			return;
		}
		Hashtable ht = (Hashtable)MiniJSON.jsonDecode(request.text);
		if (ht == null)
		{
			return;
		}
        // The values are stored and also passed to getAwardCallBack, which is invoked without a
        // null check, so it must be assigned before getAward runs.
        awardNumber = (string)ht["awardNumber"];
        awardType = (string)ht["awardType"];
        awardStatus = (string)ht["status"];
        getAwardCallBack(awardStatus, awardType, awardNumber);
	}

	public static void checkLeagueOpen()
	{
		string tempUrl = SdkWorkManager.instance.getServerUrl() + "/isRankOpen.do";

		// Reports "connectfail" on a request error, "open" when the body is exactly "1", and
		// "close" for any other body; checkLeagueStateCallback must be assigned first.
		FiberCtrl.Pool.Run(TactileRequest.Run(tempUrl, delegate(WWW request) 
		                                      {
			if (request.error != null)
			{
				checkLeagueStateCallback("connectfail");
               
				return;
			}
			if(request.text == "1")
			{
				checkLeagueStateCallback("open");
			}
			else
			{
				checkLeagueStateCallback("close");
			}
			
			
		}), false);
	}

}
