/*
 * Gathers all persistent player state into one object, saved as a single JSON string under the key
 * "UserSettings" through TactilePlayerPrefs and rebuilt by Load. The constructor builds a default
 * set of sub-managers. JsonSerializable attributes choose which properties are written, and
 * Embedded ones are nested as objects. Load falls back to a default instance when nothing usable
 * is stored, then links Stats to Currency, because event subscriptions are not part of the saved
 * data.
 */
using System;
using UnityEngine;

//Stores all the things that have been set in the game
public class UserSettingsManager
{
	public UserSettingsManager()
	{
		Characters = new CharacterManager();
		Boards = new BoardManager();
		Pets = new PetManager();
		Boosts = new BoostManager();
		Currency = new CurrencyManager();
		Settings = new SettingsValues();
        Stats = new StatsManager();
		Powerups = new PowerupSettingsManager();
		SpecialEvent = new SpecialEventManager();

        // Default values for a player with no saved data: the first super box is free, the board
        // chance is 1, and the player is marked as not paying.
        FirstSuperBoxFree = true;
        ChanceForBoardInSuperBox = 1;
        PayingUser = false;
		Achievements = new MissionManager();
		PackNumber = 0;
		DailyVideoLastSeenDay = 0;
		Tokens = new TokenManager();
		DailyEvent = new DailyEventManager();

		LeagueParticipationRewards = new ParticipationRewardManager();
        TournamentParticipationRewards = new ParticipationRewardManager();
		vip = new VipManager();
		signData = new WeekSignData();
		FreeGearBoxeS = new FreeGearBox();
		purchaseRecords = new PurchaseRecords();
		freePushSetting = new FreePushSetting();
	}
	
    private static string UserSettingsPrefsKey = "UserSettings";
    /// <summary>
    /// Converts this object to a hashtable and then to JSON, stores it as a secured string, and
    /// calls PlayerPrefs.Save to write pending preference changes to disk.
    /// </summary>
    public void Save()
    {
        //Save the data
    	var serializedSettings = JsonSerializer.ObjectToHashtable(this);
    	var settingsStr = serializedSettings.toJson();
    	TactilePlayerPrefs.SetSecuredString(UserSettingsPrefsKey, settingsStr);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// succes is set to true whenever a non-empty string was found, even if deserializing it
    /// returns null; in that case a default instance is returned.
    /// </summary>
    public static UserSettingsManager Load(out bool succes)
    {
        //Load the data
        UserSettingsManager toReturn = null;
        succes = false;
        if (TactilePlayerPrefs.HasKey(UserSettingsPrefsKey))
        {
            var testSavedSettingsString = TactilePlayerPrefs.GetSecuredString(UserSettingsPrefsKey, null);
            if (testSavedSettingsString != null && testSavedSettingsString.Length > 0)
            {
                succes = true;
                var deserializedSavedSettings = testSavedSettingsString.hashtableFromJson();
                toReturn = JsonSerializer.HashtableToObject<UserSettingsManager>(deserializedSavedSettings);
            }
        }

        if (toReturn == null)
        {
            toReturn = new UserSettingsManager();
        }

        // Runs for both loaded and default instances, so coin and diamond changes reach Stats
        // either way.
        toReturn.Stats.SetCurrencyManager(toReturn.Currency);
        return toReturn;
    }

    /// <summary>
    /// Only deletes the stored string; any instance already in memory is left unchanged.
    /// </summary>
    public static void Clear()
    {
        if (TactilePlayerPrefs.HasKey(UserSettingsPrefsKey))
        {
            TactilePlayerPrefs.DeleteKey(UserSettingsPrefsKey);
        }
    }

    /// <summary>
    /// Drawn once per instance from 10000 to 99999. It has no JsonSerializable attribute.
    /// </summary>
    public int randomValue = UnityEngine.Random.Range(10000, 100000);

    //character related stuff
    [JsonSerializable("characters", JsonOption.Embedded)]
    public CharacterManager Characters { get; private set; }

    //Board related stuff
    [JsonSerializable("boards", JsonOption.Embedded)]
    public BoardManager Boards { get; private set; }

    //Pets related stuff
    [JsonSerializable("pets", JsonOption.Embedded)]
    public PetManager Pets { get; private set; }

    //Boosts
    [JsonSerializable("boosts", JsonOption.Embedded)]
    public BoostManager Boosts { get; private set; }

    //Currency
    [JsonSerializable("currency", JsonOption.Embedded)]
    public CurrencyManager Currency { get; private set; }


    //General stuff
    [JsonSerializable("settings", JsonOption.Embedded)]
    public SettingsValues Settings { get; private set; }
    
    
    
    [JsonSerializable("likedFacebook")]
    public bool LikedOnFacebook { get; set; }

    [JsonSerializable("followedTwitter")]
    public bool FollowedOnTwitter { get; set; }

    [JsonSerializable("tutorial")]
    public bool TutorialActive { get; set; }

    /// <summary>
    /// Initialised to 1 by the constructor; loaded data overwrites it.
    /// </summary>
    [JsonSerializable("boardChance")]
    public float ChanceForBoardInSuperBox { get; set; }

    [JsonSerializable("paying")]
    public bool PayingUser { get; set; }

    
    [JsonSerializable("freebox")]
    public bool FirstSuperBoxFree { get; set; }

    
    
    [JsonSerializable("powerups", JsonOption.Embedded)]
	public PowerupSettingsManager Powerups { get; private set; }

    [JsonSerializable("stats", JsonOption.Embedded)]
	public StatsManager Stats { get; private set; }

    [JsonSerializable("specialEvent", JsonOption.Embedded)]
	public SpecialEventManager SpecialEvent { get; private set; }

    [JsonSerializable("achievements", JsonOption.Embedded)]
	public MissionManager Achievements { get; private set; }

	[JsonSerializable("packNumber")]
	public int PackNumber { get; set; }



    [JsonSerializable("dailyVideoLastSeenDay")]
    public int DailyVideoLastSeenDay { get; set; }
	
	


    [JsonSerializable("tokens", JsonOption.Embedded)]
	public TokenManager Tokens { get; private set; }

    [JsonSerializable("dailyEvent", JsonOption.Embedded)]
	public DailyEventManager DailyEvent { get; private set; }

    [JsonSerializable("leagueParticipation", JsonOption.Embedded)]
	public ParticipationRewardManager LeagueParticipationRewards { get; private set; }

    [JsonSerializable("tournamentParticipation", JsonOption.Embedded)]
	public ParticipationRewardManager TournamentParticipationRewards { get; private set; }

	/// <summary>
	/// vip has a public setter, unlike most of the embedded managers here.
	/// </summary>
	[JsonSerializable("vip", JsonOption.Embedded)]
	public VipManager vip { get; set; }

	[JsonSerializable("freeGearBox", JsonOption.Embedded)]
	public FreeGearBox FreeGearBoxeS{ get; set; }

	[JsonSerializable("signData", JsonOption.Embedded)]
	public WeekSignData signData { get; private set; }

	[JsonSerializable("purchaseRecords", JsonOption.Embedded)]
	public PurchaseRecords purchaseRecords { get; private set; }
	
	[JsonSerializable("gamePushSettings", JsonOption.Embedded)]
	public GamePushSettings gamePushSettings {  get; set;}
	
	[JsonSerializable("freePushSetting", JsonOption.Embedded)]
	public FreePushSetting freePushSetting {  get; set;}
	
	
}
