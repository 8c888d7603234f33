/*
 * Drives the activity screen. Tab 0 shows the VIP offer with a buy or claim button, and each tab i
 * above 0 shows entry i-1 of the activity manager's list, with one award row per award. The
 * selected tab and the cached activity list are static, so they are shared by all instances and
 * outlive disable and enable. Award rows are named "ActivityAwardItem_<activity index>_<award
 * index>" and are always found again by that name, never by a kept reference. Buttons route clicks
 * by method name through the UIButtonSimple receiver and methodName, and turning a button off
 * clears its receiver. Initialize must run first, because OnEnable and OnDisable return while game
 * is null.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ActivityTab : MonoBehaviour
{
	/// <summary>
	/// Set only by Initialize. While it is null, OnEnable and OnDisable do nothing.
	/// </summary>
	private Game game;
	public GameObject getButton;
	public GameObject item;
	public GameObject activityTab;
	public GameObject tabTitle;//活动标题
	public GameObject tabContent;//活动内容
	public GameObject itemBox;

	public GameObject activityAwardItem;

	/// <summary>
	/// spName and laText share one index order: coins, then three boosts. laText values go through
	/// int.Parse, so they must stay numeric strings. Notification loops start at index 1, so the
	/// coin sprite at index 0 is never shown there.
	/// </summary>
	[HideInInspector]
	public static string[] spName ={"gui_currency_coins_1", "gui_shop_icon_headstart", "gui_shop_icon_shield","gui_shop_icon_finalblast"};
	//水晶，火跳，冰冻，火箭
	public static string[] laText ={"2000", "2", "2", "2"};
			
	public UIScrollableHorizontalPanelBase scrollPanel;
	
	public UIAtlas atlas_activity;
	public UIAtlas atlas;
	
	/// <summary>
	/// 0 means the VIP tab, and any value i above 0 selects activityInfos[i-1]. DestroyAwardItem
	/// resets it to 0.
	/// </summary>
	private static int selectTab = 0;
	private static List<GameObject> itemList;
	/// <summary>
	/// Index 0 is used for prop-cast awards and index 1 for bucks awards, as chosen in
	/// getActivityItemName.
	/// </summary>
	private static string[] awardName = new string[] { "gui_currency_coins_1", "gui_currency_bucks_3" };//奖励图片
	public GameObject result;
	/// <summary>
	/// Index 0 is the style for disabled buttons and index 1 for active ones, so the list needs at
	/// least two entries.
	/// </summary>
	public List<UIFontStyle> styleList;
	/// <summary>
	/// Re-read from the activity manager at most entry points before row names are rebuilt, so the
	/// indices match the manager's current list.
	/// </summary>
	private static BetterList<ActivityInfo> activityInfos;
	public GameObject activityContent;//活动白色内容框

	public void Initialize(Game game)
	{
		this.game = game;
		
		// This assigns the handler, replacing any earlier one. Progress changes then re-apply the
		// award button states of the shown activity.
		game.Director.gameActivityManager.onProgressChange = () =>
		{
			flushAwardButton();
		};
		
		activityInfos = game.Director.gameActivityManager.activityInfos;
		
		// Starts in the VIP layout, which matches selectTab 0: get button and VIP text shown,
		// activity text box hidden.
		getButton.SetActive(true);
		tabContent.GetComponent<UILabel>().text = Language.Get("VIP_CONTENT");
		tabContent.SetActive(true);

		activityContent.SetActive(false);
	}
	
	/// <summary>
	/// Refreshes only the selected activity's existing rows: button state, title text and click
	/// payload. The VIP tab returns at once because it has no rows, and rows not yet cloned are
	/// skipped. Tab 3, award 1 gives payload "2,1".
	/// </summary>
	private void flushAwardButton()
	{
		activityInfos = game.Director.gameActivityManager.activityInfos;
		if(selectTab == 0)
		{
			return;
		}
		BetterList<ActivityAward> activityAwards = activityInfos[selectTab-1].awards;
		for (int j = 0; j < activityAwards.size; j++) {
			string itemName = "ActivityAwardItem_" + (selectTab - 1) + "_" + j;
			if (transform.FindChild(itemName) != null) {
				GameObject go = transform.FindChild(itemName).gameObject;
				// CanReceive gives an active button. NonReceive gives a gray "已领取" (claimed)
				// button. Any other status gives a gray "领取" (claim) button.
				if(activityAwards[j].status == (int)AwardStatus.CanReceive)
				{
					awardButtonOn(go);
				}else if(activityAwards[j].status == (int)AwardStatus.NonReceive)
				{
					awardButtonOff(go,true);
				}else
				{
					awardButtonOff(go,false);
				}
				showLimitTip(go,activityAwards[j]);
				go.GetComponent<ActivityAwardItem>().awardButton.GetComponent<UIButtonSimple>().payload = (selectTab - 1).ToString() + "," + j;
				go.SetActive(true);
			}
		}
	}
	
	/// <summary>
	/// Removes every row of every activity by its rebuilt name and returns the selection to the VIP
	/// tab. Unity's Destroy takes effect after the current frame's update, so lookups later in the
	/// same frame still find these rows.
	/// </summary>
	private void DestroyAwardItem()
	{
		activityInfos = game.Director.gameActivityManager.activityInfos;
		for (int i = 0; i < activityInfos.size; i++) {
			BetterList<ActivityAward> activityAwards = activityInfos[i].awards;
			for (int j = 0; j < activityAwards.size; j++) {
				string itemName = "ActivityAwardItem_" + i + "_" + j;
				if (transform.FindChild(itemName) != null) {
					GameObject go = transform.FindChild(itemName).gameObject;
					Destroy(go);
				}
			}
		}
		selectTab = 0;
	}
	
	/// <summary>
	/// Disables by clearing the receiver, so clicks reach no method, and by clearing
	/// scaleTransform, so the press gives no scaling. isGet picks the claimed label over the claim
	/// label.
	/// </summary>
	private void awardButtonOff(GameObject go,bool isGet)
	{
		ActivityGetButtons ag = go.GetComponent<ActivityAwardItem>().awardButton.GetComponent<ActivityGetButtons>();
		ag.getButtonIcon.spriteName = "btn_gray";
		UIButtonSimple us = go.GetComponent<ActivityAwardItem>().awardButton.GetComponent<UIButtonSimple>();
		us.receiver = null;
		GenericButton gb = go.GetComponent<ActivityAwardItem>().awardButton.GetComponent<GenericButton>();
		gb.scaleTransform =null;
		if (isGet)
		{
			ag.getButtonTitle.text = "已领取";	
		}else{
			ag.getButtonTitle.text = "领取";
		}
		ag.getButtonTitle.fontStyle = styleList[0];
	}
	
	/// <summary>
	/// Routes clicks to awardButtonClicked on the activityTab object and scales the button itself
	/// when pressed.
	/// </summary>
	private void awardButtonOn(GameObject go)
	{
		ActivityGetButtons ag = go.GetComponent<ActivityAwardItem>().awardButton.GetComponent<ActivityGetButtons>();
		ag.getButtonIcon.spriteName = "btn_green";
		UIButtonSimple us = go.GetComponent<ActivityAwardItem>().awardButton.GetComponent<UIButtonSimple>();
		us.receiver = activityTab;
		us.methodName = "awardButtonClicked";
		GenericButton gb = go.GetComponent<ActivityAwardItem>().awardButton.GetComponent<GenericButton>();
		gb.scaleTransform = go.GetComponent<ActivityAwardItem>().awardButton.transform;
		ag.getButtonTitle.text = "领取";
		ag.getButtonTitle.fontStyle = styleList[1];
	}

	/// <summary>
	/// 购买vip成功刷新按钮
	/// </summary>
	public void buyVipSuccessButtonUpdate()
	{
		// Gives the VIP button the same disabled look as awardButtonOff, right after a purchase.
		getButton.GetComponent<ActivityGetButtons>().getButtonIcon.spriteName = "btn_gray";
		getButton.GetComponent<UIButtonSimple>().receiver = null;
		getButton.GetComponent<GenericButton>().scaleTransform = null;
		getButton.GetComponent<ActivityGetButtons>().getButtonTitle.text = "已领取";
		getButton.GetComponent<ActivityGetButtons>().getButtonTitle.fontStyle = styleList[0];
	}
	
	/// <summary>
	/// Null or empty input returns a fixed fallback value, so callers can still compare dates.
	/// Other text goes to Convert.ToDateTime, which parses with the current culture and throws on
	/// text it cannot read.
	/// </summary>
	public DateTime getDataTimeFromString(string str)
	{
		if(string.IsNullOrEmpty(str))
		{
			return new  DateTime(2015, 1, 1, 1, 1, 1);
		}
		return Convert.ToDateTime(str);
	}
	
	/// <summary>
	/// Three states: not VIP shows "购买" (buy) routed to VipButtonClicked; VIP and already claimed
	/// today shows a disabled "已领取"; otherwise it shows "领取" routed to the same handler.
	/// </summary>
	private void vipButtonUpdate()
	{
		//当前vip没有购买成功，刷新按钮
		if(!game.Director.UserSettings.vip.EnableVip)
		{
			getButton.GetComponent<ActivityGetButtons>().getButtonIcon.spriteName = "btn_green";
			getButton.GetComponent<UIButtonSimple>().receiver = activityTab;
			getButton.GetComponent<UIButtonSimple>().methodName = "VipButtonClicked";
			getButton.GetComponent<ActivityGetButtons>().getButtonTitle.text = "购买";
			getButton.GetComponent<ActivityGetButtons>().getButtonTitle.fontStyle = styleList[1];
		}else{
			DateTime dt = getDataTimeFromString(game.Director.UserSettings.vip.LastGetVipGiftTime);
			// Compares only the calendar Date parts. A claim at 09:00 and a server time of 21:00
			// on the same day count as claimed, while the next day enables claiming. An empty
			// stored server time also counts as claimed, so no daily gift is offered without
			// server time.
			if(getDataTimeFromString(TactilePlayerPrefs.GetString("current_activity_time")).Date == dt.Date||string.IsNullOrEmpty(TactilePlayerPrefs.GetString("current_activity_time",string.Empty)))
			{
				//今天已领取
				getButton.GetComponent<ActivityGetButtons>().getButtonIcon.spriteName = "btn_gray";
				getButton.GetComponent<UIButtonSimple>().receiver = null;
				getButton.GetComponent<GenericButton>().scaleTransform = null;
				getButton.GetComponent<ActivityGetButtons>().getButtonTitle.text = "已领取";
				getButton.GetComponent<ActivityGetButtons>().getButtonTitle.fontStyle = styleList[0];
			}else{
				//未领取
				getButton.GetComponent<ActivityGetButtons>().getButtonIcon.spriteName = "btn_green";
				getButton.GetComponent<UIButtonSimple>().receiver = activityTab;
				getButton.GetComponent<UIButtonSimple>().methodName = "VipButtonClicked";
				getButton.GetComponent<ActivityGetButtons>().getButtonTitle.text = "领取";
				getButton.GetComponent<ActivityGetButtons>().getButtonTitle.fontStyle = styleList[1];
			}
		}
	}
	
	/// <summary>
	/// Fetches server time asynchronously. The callback first clears the stored time so that a
	/// failed request leaves it empty. Meanwhile the code below runs at once: it destroys rows,
	/// resets to the VIP tab and redraws, so vipButtonUpdate first runs with the previously stored
	/// time and again when the response arrives.
	/// </summary>
	private void OnEnable()
	{
		if (game == null)
			return;
		
		FiberCtrl.Pool.Run(TactileRequest.Run(SdkWorkManager.instance.getServerUrl() + "/getServerTime.do", (WWW request) => 
				{
					TactilePlayerPrefs.SetString("current_activity_time", string.Empty);	
					
					// WWW has some error. Go back.
					if (request.error != null )
					{
						vipButtonUpdate();
						return;
					}else{
						Hashtable response = (Hashtable) MiniJSON.jsonDecode(request.text);
						
						//解析服务器返回的时间
						if(response != null)
						{
							// The cast unboxes, so the decoded "time" value must be a boxed
							// double, or an InvalidCastException is thrown.
							var jsonRetTime = UnixTime.UnixTimestampToDateTime((double)response["time"]);
							TactilePlayerPrefs.SetString("current_activity_time",jsonRetTime.ToString());		
						}
						
						vipButtonUpdate();
					}
				}));
		activityInfos = game.Director.gameActivityManager.activityInfos;
		DestroyAwardItem();
		flushActivityTab();
		
		int iExitCode = -1;
		
		// Runs the push view for the activity window on its own fiber, without holding up the tab
		// setup above.
		FiberCtrl.Pool.Run(game.Director.ShowGamePushView(GamePushView.PushWindow.openActivity,(exitCode)=>{
			iExitCode = exitCode;
		}));

	}
	
	private void OnDisable()
	{
		if (game == null)
			return;
	}
	
	/// <summary>
	/// 购买vip的回调
	/// </summary>
	public void buyVipCallback(string identify, PayStatus result, object data)
	{
		//购买成功
		if(((int)result)==0&&!game.Director.UserSettings.vip.EnableVip)
		{
			// Result 0 counts as success. The EnableVip check makes a repeated callback grant
			// nothing a second time, and the flag is set before the gift.
			game.Director.UserSettings.vip.EnableVip=true;

			//获取奖励
			buyVipSuccessGetAward();

			//刷新按钮
			buyVipSuccessButtonUpdate();
		}
	}
	
	/// <summary>
	/// VIP users claim the daily gift. Others start the "vip" purchase, whose result arrives in
	/// buyVipCallback.
	/// </summary>
	private void VipButtonClicked(UIEvent e)
	{
		if(game.Director.UserSettings.vip.EnableVip)
		{
			//领取奖励
			getVipAward();
		}else{
			//购买成功后获得奖励
			SdkWorkManager.instance.purchase("vip",new SdkWork.payCallBack(buyVipCallback),"buyVipCallback");
		}

	}
	/// <summary>
	/// 购买vip成功获取奖励
	/// </summary>
	public void buyVipSuccessGetAward()
	{
		//虚拟货币
		int cryStalNumber = int.Parse(laText[0]);
		int headNumber = int.Parse(laText[1]);
		int freezeNumber = int.Parse(laText[2]);
		int fireNumber = int.Parse(laText[3]);
		
		// The purchase gift also records the current server time as the last gift time, so the
		// daily claim stays disabled for the rest of that day.
		game.Director.UserSettings.Currency.Coins += cryStalNumber;
		
		game.Director.UserSettings.vip.LastGetVipGiftTime = TactilePlayerPrefs.GetString("current_activity_time", string.Empty);
		
		game.Director.UserSettings.Boosts.AddAmountFromShopItemType(ShopItemType.Headstart, headNumber);
		game.Director.UserSettings.Boosts.AddAmountFromShopItemType(ShopItemType.FinalBlast, fireNumber);
		game.Director.UserSettings.Boosts.AddAmountFromShopItemType(ShopItemType.Shield, freezeNumber);

		// Only the purchase gift adds free gear boxes; getVipAward adds none.
		game.Director.UserSettings.FreeGearBoxeS.NumGearBoxFree += 2;
		
		game.Director.UserSettings.Save();
		getButton.GetComponent<ActivityGetButtons>().getButtonIcon.spriteName = "btn_gray";
		getButton.GetComponent<UIButtonSimple>().receiver = null;
		// Shows one notification per boost sprite, indices 1 to 3, skipping the coin sprite.
		for (int i=1; i< spName.Length; i++)
		{
			game.GameMenu.Notification.ShowView<NotificationView>().ShowNotification(string.Format("+{0}", Language.FormatNumber(fireNumber)), string.Empty, NotificationView.MessageType.Coins, 2, ActivityTab.spName[i]);
		}
		
	}
	
	/// <summary>
	/// Grants the daily gift only when VIP is on and the server date differs from the last gift
	/// date, then stores the server time as the new last gift time.
	/// </summary>
	private void getVipAward()
	{
		//虚拟货币
		int cryStalNumber = int.Parse(laText[0]);
		int headNumber = int.Parse(laText[1]);
		int freezeNumber = int.Parse(laText[2]);
		int fireNumber = int.Parse(laText[3]);
		
		DateTime lastdt = getDataTimeFromString(game.Director.UserSettings.vip.LastGetVipGiftTime);
		DateTime dt = getDataTimeFromString(TactilePlayerPrefs.GetString("current_activity_time"));
		if(game.Director.UserSettings.vip.EnableVip&&dt.Date != lastdt.Date)
		{
			game.Director.UserSettings.Currency.Coins += cryStalNumber;
			game.Director.UserSettings.vip.LastGetVipGiftTime = dt.ToString();
			game.Director.UserSettings.Boosts.AddAmountFromShopItemType(ShopItemType.Headstart, headNumber);
			game.Director.UserSettings.Boosts.AddAmountFromShopItemType(ShopItemType.FinalBlast, fireNumber);
			game.Director.UserSettings.Boosts.AddAmountFromShopItemType(ShopItemType.Shield, freezeNumber);
			
			game.Director.UserSettings.Save();
			getButton.GetComponent<ActivityGetButtons>().getButtonIcon.spriteName = "btn_gray";
			getButton.GetComponent<UIButtonSimple>().receiver = null;
			for (int i=1; i< spName.Length; i++)
			{
				game.GameMenu.Notification.ShowView<NotificationView>().ShowNotification(string.Format("+{0}", Language.FormatNumber(fireNumber)), string.Empty, NotificationView.MessageType.Coins, 2, ActivityTab.spName[i]);
			}
		}
	}
	
	private void TabButtonClicked(UIEvent e)
	{
		// The tab button payload must be a boxed int, or the cast throws.
		selectTab = (int)e.payload;
		flushButton();
		flushActivityTab();
	}
	
	/// <summary>
	/// The VIP branch hides activity content and clears all rows. The activity branch clones rows
	/// on the first visit, detected by a missing row 0, and only refreshes them on later visits.
	/// Either way showAwardButton hides the rows of other activities.
	/// </summary>
	public void flushActivityTab()
	{
		int i = selectTab;
		// 加载活动界面
		if (i == 0)
		{
			activityTab.GetComponent<UISlicedSprite>().spriteName = "ui_bg_act_vip";
			tabTitle.SetActive(false);
			tabContent.GetComponent<UILabel>().text = Language.Get("VIP_CONTENT");
			tabContent.SetActive(true);

			activityContent.SetActive(false);
			itemBox.SetActive(true);
			getButton.SetActive(true);
			
			vipButtonUpdate();
			showAwardButton();
			result.SetActive(false);
			// This runs after showAwardButton, so returning to the VIP tab removes all rows, and
			// the next activity visit clones them again.
			DestroyAwardItem();
			
		}else
		{
			activityTab.GetComponent<UISlicedSprite>().spriteName = "ui_bg_actbg01";
			itemBox.SetActive(false);
			getButton.SetActive(false);
			string itemName = "ActivityAwardItem_" + (i - 1) + "_" + 0;
			if (transform.FindChild(itemName) == null) {
				awardItemClone(i - 1, activityInfos[i - 1].awards);
			}else{
				flushAwardButton();
			}
			showAwardButton();
			
			
			tabTitle.SetActive(true);
			//活动标题
			tabTitle.GetComponent<UILabel>().text = activityInfos[i-1].name;
			//活动内容
			tabContent.SetActive(false);
			activityContent.GetComponent<UILabel>().text = activityInfos[i-1].content;
			activityContent.SetActive(true);
			//活动结果
			showReslut(i - 1);
		}
	}
	
	
	/// <summary>
	/// Draw activities show no result. Others show the localized prefix, then progress with 次
	/// (times) for share activities or 分 (points) otherwise, then the rank. Progress 120 at rank 3
	/// in a score activity gives prefix + "120分(第3名)".
	/// </summary>
	private void showReslut(int index)
	{
		//如果是抽奖活动不显示活动结果
		if(activityInfos[index].type == (int)ActivityType.ActivityTypeDraw)
		{
			result.SetActive(false);
		}else{
			int progress = activityInfos[index].curProgress;
			int rank = getRankInActivity(index);
			string resultString = Language.Get("ACTIVITY_RESULT");
			
			
			string progressString = string.Empty;
			if(activityInfos[index].type == (int)ActivityType.ActivityTypeShare)
			{
				progressString = progress + "次";
			}else{
				progressString = progress + "分";
			}
			
			
			string rankString = string.Empty;
			// Rank 0 shows "(未上榜)" (not ranked), a positive rank shows its place, and a negative
			// rank adds nothing.
			if(rank == 0)
			{
				rankString = "(未上榜)";
			}else if(rank > 0)
			{
				rankString = "(第" + rank + "名)";
			}
			
			
			result.GetComponent<UILabel>().text = resultString + progressString + rankString;
			result.SetActive(true);
		}
		
	}
	
	//获取活动中的排名
	private int getRankInActivity(int index)
	{
		// Takes the rank from the first award with a positive receive limit, or returns -1 when
		// there is none, which leaves the rank text empty.
		BetterList<ActivityAward> awards = activityInfos[index].awards;
		for (int i = 0; i < awards.size; i ++)
		{
			ActivityAward a = awards[i];
			if(a.awardReceiveNumberLimit > 0)
			{
				return a.curReceiveRankIndex;
			}
		}
		return -1;
	}
	
	
	/// <summary>
	/// Shows the selected activity's rows and hides all others. With selectTab 0 no index matches,
	/// so every row is hidden.
	/// </summary>
	private void showAwardButton()
	{
		for (int i = 0; i < activityInfos.size; i++) {
			if (i == selectTab - 1) {
				for (int j = 0; j < activityInfos[i].awards.size; j++) {
					string itemName = "ActivityAwardItem_" + i + "_" + j;
					if (transform.FindChild(itemName) != null) {
						GameObject go = transform.FindChild(itemName).gameObject;
						go.SetActive(true);
					}
				}
			}else
			{
				for (int j = 0; j < activityInfos[i].awards.size; j++) {
					string itemName = "ActivityAwardItem_" + i + "_" + j;
					if (transform.FindChild(itemName) != null) {
						GameObject go = transform.FindChild(itemName).gameObject;
						go.SetActive(false);
					}
				}
			}
		}
	}
	
	
	private void awardButtonClicked(UIEvent e)
	{
		
		// The payload is "activity index,award index", as written when rows are cloned or
		// refreshed. The first part indexes activityInfos and is not the activity's aId.
		string payload = (string)e.payload;
		//活动Id
		int activityId = int.Parse(payload.Split(',')[0]);
		//奖励Id
		int awardIndex = int.Parse(payload.Split(',')[1]);
		
		string itemName = "ActivityAwardItem_" + activityId + "_" + awardIndex;
		GameObject go = transform.FindChild(itemName).gameObject;
		// Disables the button before the request, so repeat clicks do nothing while it is pending.
		// flushAwardButton in the callback then restores the real state.
		awardButtonOff(go,false);
		
		getActivityAward(activityId,awardIndex);
	}
	
	
	/// <summary>
	/// Sends the activity's aId and the award's awardId to the manager. On an error status it shows
	/// an alert, and in every case it re-applies the button states.
	/// </summary>
	private void getActivityAward(int activityId,int awardIndex)
	{
		//奖励Id
		string awardId = activityInfos[activityId].awards[awardIndex].awardId;
		
		game.Director.gameActivityManager.receiveAward(activityInfos[activityId].aId,  awardId, (int status) => {
			
			if (status == ActivityConstants.Status_Error) {
				FiberCtrl.Pool.Run(statusError());
			}
			flushAwardButton();
		});
	}
	//联机错误
	IEnumerator statusError() {
		// Returns the platform alert as an enumerator so it can run on the fiber pool.
		return PlatformAlertView.Show(game.Director, "提示", "联网服务器失败", "确定");
	}
	
	/// <summary>
	/// Each award gets its own instance of the row prefab, placed under the activityTab object.
	/// </summary>
	private void awardItemClone(int index, BetterList<ActivityAward> awardList)
	{
		for (int a = 0; a < awardList.size; a++)
		{
			GameObject obj = (GameObject)Instantiate(activityAwardItem);
			obj.transform.parent = activityTab.transform;
			//图标初始坐标
			float y = -0.27f - 0.25f * a;
			// Rows stack downward: y = -0.27 - 0.25 * a, so a=0 gives -0.27 and a=2 gives -0.77.
			obj.transform.localPosition = new Vector3(0.05f, y, -21);
			
			// Setting a component's name renames its GameObject, which gives the row the name
			// every later lookup relies on.
			obj.GetComponent<ActivityAwardItem>().name = "ActivityAwardItem_" + index + "_" + a;
			
			
			if(awardList[a].status == (int)AwardStatus.CanReceive)
			{
				awardButtonOn(obj);
			}else if(awardList[a].status == (int)AwardStatus.NonReceive)
			{
				awardButtonOff(obj,true);
			}else
			{
				awardButtonOff(obj,false);
			}
			showLimitTip(obj,awardList[a]);
			
			
			// Only the first detail of each award is shown, so activityAwardDetail needs at least
			// one entry.
			ActivityAwardDetail aad = awardList[a].activityAwardDetail[0];
			
			obj.GetComponent<ActivityAwardItem>().award.GetComponent<ActivityItem>().icon.spriteName = getActivityItemName(aad);
			obj.GetComponent<ActivityAwardItem>().award.GetComponent<ActivityItem>().text.text = "X" + aad.number;
			obj.GetComponent<ActivityAwardItem>().awardButton.GetComponent<UIButtonSimple>().payload = "" + index + "," + a;
			obj.SetActive(true);
		}
	}
	
	/// <summary>
	/// Award types other than prop-cast and bucks get an empty sprite name.
	/// </summary>
	private string getActivityItemName(ActivityAwardDetail activityAwardDetail)
	{
		string s = string.Empty;
		switch (activityAwardDetail.awardType)
		{
			case (int)AwardType.AwardTypePropCast:
				s = awardName[0];
				break;
			case (int)AwardType.AwardTypeBucks:
				s = awardName[1];
				break;
		}
		
		return s;
	}
	
	
	/// <summary>
	/// The title text is the award's desc in both branches.
	/// </summary>
	private void showLimitTip(GameObject go,ActivityAward aa)
	{			
		string s = string.Empty;
		if(aa.awardReceiveNumberLimit == -1)
		{
			go.GetComponent<ActivityAwardItem>().awardTitle.text = aa.desc;
		}else
		{
			go.GetComponent<ActivityAwardItem>().awardTitle.text = aa.desc + s;
		}
	}
	
	
	/// <summary>
	/// Button list positions must match selectTab numbering. The VIP button uses the "_off" sprite
	/// when selected and "_on" otherwise, and activity buttons are orange when selected and green
	/// otherwise.
	/// </summary>
	private void flushButton()
	{
		List<GameObject> buttons =  scrollPanel.GetComponent<ActivityButtonClone>().buttonList;
		for(int i = 0; i < buttons.Count; i ++)
		{
			GameObject button = buttons[i];
			if(i==selectTab)
			{
				if(i==0)
				{
					button.GetComponent<ActivityButton>().icon.spriteName = "ui_btn_act_vip_off";
				}else
				{
					button.GetComponent<ActivityButton>().icon.spriteName = "btn_orange";
				}
			}else
			{
				if(i==0)
				{
					button.GetComponent<ActivityButton>().icon.spriteName = "ui_btn_act_vip_on";
				}else
				{
					button.GetComponent<ActivityButton>().icon.spriteName = "btn_green";
				}
			}
		}
	}
}
