using UnityEngine;

/// <summary>
/// Integer codes for activity tab types, award types, claim status and settlement mode; they must
/// match the values carried in activity data.
/// </summary>
public class ActivityConstants
{
	public ActivityConstants ()
	{
	}
	
	//活动页面左侧按钮-摩卡点数
	public const int Mocha_Point_Type = 1;
	//活动页面左侧按钮-积分点数
	public const int Total_Point_Type = 2;
	//活动页面左侧按钮-登陆
	public const int Login_Type = 3;
	//活动页面左侧按钮-里程点数
	public const int Streak_Point_Type = 4;
	//活动页面左侧按钮-单词累积摩卡
	public const int Mocha_Point_Add_Up_Type = 5;
	//活动页面左侧按钮-单词积分累积
	public const int Total_Point_Add_Up_Type = 6;
	//活动页面左侧按钮-距离累积
	public const int Streak_Point_Add_Up_Type = 7;
	//活动页面左侧按钮-瘦狗追星
	public const int Super_Skater_Type = 8;
	
	//奖品类型-京豆
	public const int Award_Type_JD = 1;
	//奖品类型-双倍卡
	public const int Award_Type_Double_Point = 2;
	//奖品类型-话费
	public const int Award_Type_Huafei = 3;
	//奖品类型-人民币
	public const int Award_Type_Gold = 4;
	//奖品类型-钥匙
	public const int Award_Type_Key = 5;
	
	//活动payload状态
	//领取奖励失败
	public const int Status_Error = -1;
	//未完成
	public const int Status_Fail = 0;
	//已完成
	public const int Status_Successful = 1;
	//完成活动-未领取奖励
	public const int UnFinish_Activity = 2;
	//完成活动-已领取奖励
	public const int Finish_Activity = 3;
	//完成活动-已领取奖励-不可再领取
	public const int Has_Receive_Award = 4;
	//完成活动-已领取奖励-达到次数上限
	public const int Receive_Award_Limit = 5;
	
    //活动结算方式 1-每天结算 2-活动结束时结算
    public const int Activity_SettlementType_EveryDay = 1;
    //活动结算方式 1-每天结算 2-活动结束时结算
    public const int Activity_SettlementType_EndTime = 2;
}
