using UnityEngine;

//当前奖励信息
public class ActivityAward {
    //奖励领取次数上限,-1代表无限制
    public int awardReceiveNumberLimit { get; set; }
    //奖励领取条件
    public int awardReceiveCondition { get; set; }
    //奖励当前领取次数
    public int awardReceiveCurNumber { get; set; }
    //该活动记录的状态
    public int status { get; set; }
    //奖励详情
    public BetterList<ActivityAwardDetail> activityAwardDetail { get; set;}
    //活动奖励ID
    public string awardId { get; set;}
    //规则描述
    public string desc { get; set;}
    //领取奖励时当前名次
    public int curReceiveRankIndex { get; set; }
}
