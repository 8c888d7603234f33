using UnityEngine;

//奖励详情
public class ActivityAwardDetail {
    //奖励类型:1-京豆奖励,2-双倍积分卡,3-话费,4-人民币,5-钥匙
    public int awardType { get; set; }
    //奖励数量
    public int number { get; set;}
}
