/// <summary>
/// Plain data holder for one activity: its name, time window and hour range, type, award list,
/// current progress, identifier, text content and settlement type, as settable properties with no
/// logic.
/// </summary>
public class ActivityInfo {
	public ActivityInfo() {}
	
	public string name { get; set; }
	
	public System.DateTime startTime {
		get;
		set;
	}
	
	public System.DateTime endTime {
		get;
		set;
	}
	
	public int type {
		get;
		set;
	}
	
	public BetterList<ActivityAward> awards {
		get;
		set;
	}
	
	public int curProgress {
		get;
		set;
	}
	
	public int startHour {
		get;
		set;
	}
	
	public int endHour {
		get;
		set;
	}
	
	public string aId {
		get;
		set;
	}
	
	public string content {
		get;
		set;
	}
	
	public int settlementType {
		get;
		set;
	}
}
