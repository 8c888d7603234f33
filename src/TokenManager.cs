/*
 * Tracks per-token progress and decides which token, if any, appears during a run or in a gearbox.
 * Saved TokenData records each token's level plus the day and hour of its last increment, which
 * drive the daily cap and the guaranteed-after-hours rule. Initialize must supply the
 * configuration and the character and board managers before any lookups. BeginRun picks one
 * eligible token and a spawn distance, ShouldTokenSpawn and MarkTokenAsSpawned allow a single
 * spawn, and PickupToken credits it. CheckForPrizes then creates characters or boards whose token
 * has been collected.
 */
using System;
using System.Collections.Generic;
using RestKit;
using UnityEngine;

public class TokenManager
{
    /// <summary>
    /// Saved progress for one token: total level, the day identifier of the last increment, the
    /// amount gained that day, and the hour identifier of the last increment.
    /// </summary>
    public class TokenData
    {
        [JsonSerializable("level")]
        public int Level { get; set; }

		[JsonSerializable("dlu")]
		public int DayLeveledUp { get; set; }

		[JsonSerializable("dayLevel")]
		public int DayLevelCounter { get; set; }

		[JsonSerializable("hlu")]
		public int HourLeveledUp { get; set; }
    }

    private ConfigurationManager configurationManager;
    private CharacterManager characters;
	private BoardManager boards;

	/// <summary>
	/// Run state set by BeginRun: the chosen token, its tier and the distance at which it may
	/// appear.
	/// </summary>
	private TokenDefinition tokenThisRun;
	private TokenProbabilityTier tokenProbabilityTier;
	private float tokenSpawnDistance;

	private TokenDefinition tokenPickedUp;
	private bool canTokenSpawnThisRun;

	public TokenManager()
    {
        tokenLevels = new Dictionary<string, TokenData>();
    }

	/// <summary>
	/// Must run before token lookups, runs or prize checks, because those read these fields.
	/// </summary>
	public void Initialize(ConfigurationManager configurationManager, CharacterManager characters, BoardManager boards)
    {
        this.configurationManager = configurationManager;
        this.characters = characters;
		this.boards = boards;
    }

	/// <summary>
	/// Linear search that returns the first configured token with this ID. A null ID, no config or
	/// no token list give null.
	/// </summary>
	public TokenDefinition GetTokenDefinition(string tokenID)
    {
        if (tokenID == null)
            return null;
        if (configurationManager.Config == null)
            return null;
        if (configurationManager.Config.Tokens == null)
            return null;

        for (int i = 0; i < configurationManager.Config.Tokens.Count; i++)
        {
            if (configurationManager.Config.Tokens[i].ID == tokenID)
            {
                return configurationManager.Config.Tokens[i];
            }
        }

        return null;
    }

    [JsonSerializable("tokenLevels", JsonOption.Container, typeof(TokenData))]
    private Dictionary<string, TokenData> tokenLevels { get; set; }

    public int GetTokenLevel(string tokenID)
    {
        TokenData tokenData;
        // A token that was never incremented has level 0.
        if (!tokenLevels.TryGetValue(tokenID, out tokenData))
        {
            return 0;
        }

        return tokenData.Level;
    }

    /// <summary>
    /// Creates the entry on first use. The daily counter restarts when the day identifier changes:
    /// for example, a counter of 3 from yesterday plus 1 today gives 1. The hour identifier is
    /// overwritten on every call.
    /// </summary>
    public void IncrementToken(string tokenID, int amount)
    {
        TokenData tokenData;
        if (!tokenLevels.TryGetValue(tokenID, out tokenData))
        {
            tokenData = new TokenData();
            tokenLevels.Add(tokenID, tokenData);
        }

        tokenData.Level += amount;

        var dayID = DateHelper.GetDayID();
        if (tokenData.DayLeveledUp != dayID)
        {
            tokenData.DayLevelCounter = 0;
            tokenData.DayLeveledUp = dayID;
        }

        tokenData.DayLevelCounter += amount;

        var hourID = DateHelper.GetHourID();
        tokenData.HourLeveledUp = hourID;
    }

    /// <summary>
    /// A token is unlocked when its saved level reaches the definition's Amount, or when the player
    /// already owns a character or board carrying this token ID. A null definition is never
    /// unlocked.
    /// </summary>
    private bool IsTokenUnlocked(TokenDefinition tokenDefinition)
    {
		if (tokenDefinition == null)
			return false;

        TokenData tokenData;
		if (!tokenLevels.TryGetValue(tokenDefinition.ID, out tokenData))
        {
			return IsTokenEntityUnlocked(tokenDefinition);
        }

        if (tokenData.Level >= tokenDefinition.Amount)
        {
            return true;
        }

        return IsTokenEntityUnlocked(tokenDefinition);
    }

	/// <summary>
	/// Counts only increments made today. With MaxTokensPerDay 2, a counter of 2 set today blocks
	/// the token, but the same counter from yesterday does not.
	/// </summary>
	private bool IsTokenDayLimitReached(TokenDefinition tokenDefinition)
	{
		if (tokenDefinition == null)
			return false;

		TokenData tokenData;
		if (!tokenLevels.TryGetValue(tokenDefinition.ID, out tokenData))
		{
			return false;
		}

		var dayID = DateHelper.GetDayID();
		if (dayID != tokenData.DayLeveledUp)
			return false;

		return tokenData.DayLevelCounter >= tokenDefinition.MaxTokensPerDay;
	}

	/// <summary>
	/// Measures hours since the last increment. For example, a last hour of 100, a current hour of
	/// 106 and a threshold of 6 force the token. A token never incremented is never guaranteed.
	/// </summary>
	private bool IsTokenGuaranteed(TokenDefinition tokenDefinition)
	{
		if (tokenDefinition == null)
			return false;

		TokenData tokenData;
		if (!tokenLevels.TryGetValue(tokenDefinition.ID, out tokenData))
		{
			return false;
		}

		var hourID = DateHelper.GetHourID();
		var elapsedHours = hourID - tokenData.HourLeveledUp;

		return elapsedHours >= tokenDefinition.GuaranteedTokenAfterHours;
	}

    /// <summary>
    /// Rolls each remaining token independently, so several can pass. Unlocked or day-capped tokens
    /// are skipped, and the guarantee forces a chance of 1 even when no tier exists.
    /// </summary>
    private List<TokenDefinition> GetTokensThisRun()
    {
        var spawned = new List<TokenDefinition>();
        for (int i = 0; i < configurationManager.Config.Tokens.Count; i++)
        {
            var tokenEntry = configurationManager.Config.Tokens[i];
			if (IsTokenUnlocked(tokenEntry))
			{
				continue;
			}
			if (IsTokenDayLimitReached(tokenEntry))
			{
				continue;
			}
				
			float chanceToSpawnTokenNextRun = tokenEntry.GetChanceOfSpawningTokenNextRun(GetTokenLevel(tokenEntry.ID));
			if (IsTokenGuaranteed(tokenEntry))
				chanceToSpawnTokenNextRun = 1;

			if (chanceToSpawnTokenNextRun <= 0)
				continue;
			// UnityEngine.Random.value can return 1.0, so a chance of 1 always passes.
			if (UnityEngine.Random.value <= chanceToSpawnTokenNextRun)
			{
				spawned.Add(tokenEntry);
			}
        }
        return spawned;
    }

	public void BeginRun(Game game)
    {
		// Clearing the previous pickup first means TokenPickedUp reports only this run's token.
		tokenPickedUp = null;
		var tokensThisRun = GetTokensThisRun();
		if (tokensThisRun.Count == 0)
		{
			tokenThisRun = null;
			tokenProbabilityTier = null;
			return;
		}

		// choose just one
		if (tokensThisRun.Count > 1)
		{
			// The comparer answers at random, and whichever definition ends up first becomes the
			// run's token.
			tokensThisRun.Sort((TokenDefinition a, TokenDefinition b) =>
			{
				return (UnityEngine.Random.value.CompareTo(0.5f));
			});
		}

		tokenThisRun = tokensThisRun[0];
		tokenProbabilityTier = tokenThisRun.GetProbabilityTier(GetTokenLevel(tokenThisRun.ID));
		// The distance is a random point between the tier's bounds; for example, 200 and 800 with
		// a roll of 0.25 give 350. Without a tier it falls back to 500.
		if (tokenProbabilityTier != null)
			tokenSpawnDistance = UnityEngine.Mathf.Lerp(tokenProbabilityTier.MinDistance, tokenProbabilityTier.MaxDistance, UnityEngine.Random.value);
		else
			tokenSpawnDistance = 500;

		canTokenSpawnThisRun = true;
	}

    public void EndRun(Game game)
    {
    }

	public TokenDefinition TokenThisRun { get { return tokenThisRun; } }

	public TokenDefinition TokenPickedUp { get { return tokenPickedUp; } }

	public bool ShouldTokenSpawn(int skateDistance)
	{
		if (tokenThisRun == null)
			return false;
		if (tokenProbabilityTier == null)
			return false;
		// Requires a chosen token and tier. Returns true once skateDistance reaches the rolled
		// distance, until MarkTokenAsSpawned clears the flag for the rest of the run.
		return canTokenSpawnThisRun && skateDistance >= tokenSpawnDistance;
	}

	public void MarkTokenAsSpawned()
	{
		canTokenSpawnThisRun = false;
	}

	public void PickupToken()
	{
		if (tokenThisRun == null)
			return;
		// Adds one level, which also feeds the daily counter and resets the guarantee timer.
		IncrementToken(tokenThisRun.ID, 1);

		// Update that we have picked up a token this run
		tokenPickedUp = tokenThisRun;
		// Clearing the token makes ShouldTokenSpawn return false and makes another pickup this run
		// do nothing.
		tokenThisRun = null;
	}

    public bool CheckForPrizes(Game game)
    {
        // Because of ||, boards are checked only when no character was created, so a pending board
        // waits for a later call.
        var didSomething = 
            CheckEntity(characters, () =>
            {
                game.Director.GameEventManager.FireEvent(GameEventType.LevelUpCharacter);
                game.GetGameState<GameStateMainMenu>(Game.State.MainMenu).FocusCharacter(game.Director.UserSettings.Characters.Current);
            })
             ||
            CheckEntity(boards, () =>
            {
                game.Director.GameEventManager.FireEvent(GameEventType.LevelUpBoard);
                game.Director.GameEventManager.FireEvent(GameEventType.BuyBoard);
            });
        // Settings are saved only when something was created.
        if (didSomething)
            game.SaveUserSettings();

        return didSomething;
    }

    /// <summary>
    /// Creates every unowned definition whose token is known and unlocked. Each new one becomes
    /// Current in turn, and success is called once per creation.
    /// </summary>
    bool CheckEntity<D, E>(EntityManager<D, E> entityManager, Action success)
        where D : EntityDefinition<D>, new()
        where E : Entity<E, D>, new()
    {
        var hasNewEntity = false;
        for (int i = 0; i < entityManager.Database.entities.Count; i++)
        {
            var entry = entityManager.Database.entities[i];
            var ownedEntity = entityManager.GetEntityFromDefinition(entry);
            if (ownedEntity != null)
                continue;

            var iTokenizable = (entry as ITokenizable);
            if (iTokenizable == null)
                continue;

            var tokenDefinition = GetTokenDefinition(iTokenizable.TokenID);
            if (tokenDefinition == null)
                continue;

			// The unlock can also come from another owned entity that shares the token ID.
			if (IsTokenUnlocked(tokenDefinition))
            {
                entityManager.Current = entityManager.Create(entry);
                hasNewEntity = true;
                success();
            }
        }

        return hasNewEntity;
    }

	/// <summary>
	/// Uses the same filtering as the run selection, but with gearbox chances and without the daily
	/// cap.
	/// </summary>
	private List<TokenDefinition> GetTokensInGearbox()
	{
		var spawned = new List<TokenDefinition>();
		for (int i = 0; i < configurationManager.Config.Tokens.Count; i++)
		{
			var tokenEntry = configurationManager.Config.Tokens[i];
			if (IsTokenUnlocked(tokenEntry))
			{
				continue;
			}
			float chanceInGearbox = tokenEntry.GetChanceOfTokenInGearbox(GetTokenLevel(tokenEntry.ID));
			if (IsTokenGuaranteed(tokenEntry))
				chanceInGearbox = 1;
			
			if (chanceInGearbox <= 0)
				continue;
			if (UnityEngine.Random.value <= chanceInGearbox)
			{
				spawned.Add(tokenEntry);
			}
		}
		return spawned;
	}

	// Find as gearbox token
	public TokenDefinition FindRandomGearboxToken()
	{
		var tokensInGearbox = GetTokensInGearbox();
		if (tokensInGearbox == null)
			return null;
		if (tokensInGearbox.Count == 0)
			return null;

		// choose just one
		if (tokensInGearbox.Count > 1)
		{
			tokensInGearbox.Sort((TokenDefinition a, TokenDefinition b) =>
			                     {
				return (UnityEngine.Random.value.CompareTo(0.5f));
			});
		}
		return tokensInGearbox[0];
	}

	private bool IsTokenEntityUnlocked(TokenDefinition token)
	{
		if (IsEntityUnlockedWithTokenID(characters, token))
			return true;
		if (IsEntityUnlockedWithTokenID(boards, token))
			return true;
		return false;
	}

	/// <summary>
	/// Matches only definitions the player owns whose token ID equals this token's ID.
	/// </summary>
	private bool IsEntityUnlockedWithTokenID<D, E>(EntityManager<D, E> entityManager, TokenDefinition token)
		where D : EntityDefinition<D>, new()
			where E : Entity<E, D>, new()
	{
		for (int i = 0; i < entityManager.Database.entities.Count; i++)
		{
			var entry = entityManager.Database.entities[i];
			var ownedEntity = entityManager.GetEntityFromDefinition(entry);
			if (ownedEntity == null)
				continue;
			
			var iTokenizable = (entry as ITokenizable);
			if (iTokenizable == null)
				continue;
			
			if (iTokenizable.TokenID != token.ID)
				continue;

			return true;
		}

		return false;
	}

	/// <summary>
	/// Returns the name of the first character, or failing that the first board, carrying the token
	/// ID, whether owned or not; returns null when none does.
	/// </summary>
	public string GetTokenEntityName(TokenDefinition token)
	{
		string name;
		if (TryGetEntityNameFromTokenID(characters, token, out name, ((character) => { return character.Name; })))
			return name;
		if (TryGetEntityNameFromTokenID(boards, token, out name, ((board) => { return board.Name; })))
			return name;
		return null;
	}

	private bool TryGetEntityNameFromTokenID<D, E>(EntityManager<D, E> entityManager, TokenDefinition token, out string name, GetNameCallback<D> callback)
		where D : EntityDefinition<D>, new()
		where E : Entity<E, D>, new()
	{
		for (int i = 0; i < entityManager.Database.entities.Count; i++)
		{
			var entry = entityManager.Database.entities[i];
			
			var iTokenizable = (entry as ITokenizable);
			if (iTokenizable == null)
				continue;
			
			if (iTokenizable.TokenID != token.ID)
				continue;
			
			name = callback(entry);
			return true;
		}
		
		name = null;
		return false;
	}

	/// <summary>
	/// Lets one generic lookup read a name from either definition type.
	/// </summary>
	private delegate string GetNameCallback<D>(D entityDefinition) where D : EntityDefinition<D>, new();

	public void UnlockAllTokens(Game game)
	{
		for (int i = 0; i < configurationManager.Config.Tokens.Count; i++)
		{
			var token = configurationManager.Config.Tokens[i];
			// Adds the full Amount on top of the current level, which also counts toward today's
			// cap; prizes are checked once after the loop.
			IncrementToken(token.ID, token.Amount);
		}
		CheckForPrizes(game);
	}

	public void UnlockToken(Game game, string tokenID)
	{
		for (int i = 0; i < configurationManager.Config.Tokens.Count; i++)
		{
			var token = configurationManager.Config.Tokens[i];
			if (token.ID == tokenID)
			{
				// Only the first definition with a matching ID is credited; an unknown ID changes
				// nothing.
				IncrementToken(token.ID, token.Amount);
				CheckForPrizes(game);
				break;
			}
		}
	}
}
