/// <summary>
/// Holds three serializable boolean flags, FirstStartReward, LuckyReward and EncourageReward. Each
/// is a plain property over its own field, with JSON keys matching the property names, and each
/// setter stores the value with no checks or change events.
/// </summary>
public class FreePushSetting
{
    private bool firstStartReward;
    private bool luckyReward;
    private bool encourageReward;

    [JsonSerializable("FirstStartReward")]
    public bool FirstStartReward
    {
        get
        {
            return this.firstStartReward;
        }
        set
        {
            this.firstStartReward = value;
        }
    }

    [JsonSerializable("LuckyReward")]
    public bool LuckyReward
    {
        get
        {
            return this.luckyReward;
        }
        set
        {
            this.luckyReward = value;
        }
    }

    [JsonSerializable("EncourageReward")]
    public bool EncourageReward
    {
        get
        {
            return this.encourageReward;
        }
        set
        {
            this.encourageReward = value;
        }
    }
}
