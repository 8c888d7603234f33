/// <summary>
/// Holds a free gearbox count, the day ID on which free gearboxes were first received and a box
/// type, each exposed as a JSON-serializable property. The count setter keeps the value within
/// 0..3. ResetFreeGearBoxNum and CheckDate refill the count to 3 for VIP or 1 otherwise and clear
/// the day. CheckDate compares the stored day with DateHelper.GetDayID(): an earlier positive day
/// refills, a negative or future day zeroes both, and the same day or 0 changes nothing.
/// </summary>
public class FreeGearBox
{

    private int numGearBoxFree;    //免费格子数
    private int firstGetTime;    //第一次得到免费格子数的时间
    private int iBoxType = 1; //奖励格子类型 铜银金

    public FreeGearBox()
    {
    }

    [JsonSerializable("freeGearboxnum")]
    public int NumGearBoxFree
    {
        get
        {
            return this.numGearBoxFree;
        }
        set
        {
            if (this.numGearBoxFree != value)
            {
                this.numGearBoxFree = value;
            }
            // Clamping runs after assignment, so setting 5 stores 3 and setting -2 stores 0.
            this.numGearBoxFree = this.numGearBoxFree < 0 ? 0 : this.numGearBoxFree;
            if (this.numGearBoxFree > 3)
            {
                this.numGearBoxFree = 3;
            }
        }
    }

    [JsonSerializable("iBoxType")]
    public int GearBoxType
    {
        get
        {
            return this.iBoxType;
        }
        set
        {
            this.iBoxType = value;
        }
    }

    [JsonSerializable("firstGetTime")]
    public int FirstGetTime
    {
        get
        {
            return this.firstGetTime;
        }
        set
        {
            this.firstGetTime = value > 0 ? value : 0;
            // When the current day ID is not positive, the stored day and count are both
            // discarded.
            if (DateHelper.GetDayID() <= 0)
            {
                this.firstGetTime = 0;
                this.numGearBoxFree = 0;            
        }
    }
    }


    //重置数量
    public void ResetFreeGearBoxNum(bool isVip)
    {
        //每次vip权限状态变化时，重置格子数
        numGearBoxFree = isVip == true ? 3 : 1;
        firstGetTime = 0;
    }
    
    //检查日期是否有效
    public void CheckDate(bool isVip)
    {
        int currentDayID = DateHelper.GetDayID();
        
        if (firstGetTime > 0 && firstGetTime < currentDayID)
        {
            if (currentDayID - firstGetTime >= 1)
            {
                firstGetTime = 0;
                numGearBoxFree = isVip == true ? 3 : 1;
            }
        }
        else if (firstGetTime < 0 || firstGetTime > currentDayID)
        {
            firstGetTime = 0;
            numGearBoxFree = 0;
        }
    }
    
}
