/*
 * Manages the saved characters and wires their missions to the mission database and game event
 * manager. SetMissionAndGameEventManagers must supply these before characters are created or
 * initialized. Only the current character's missions run, and only while its rank is not maxed
 * out. Switching characters, or a change in that flag, begins or ends missions and moves the
 * MissionComplete subscription, which this manager re-raises.
 */
using System.Collections.Generic;
using System.Linq;
using P31.RestKit;
using UnityEngine;

public class CharacterManager : EntityManager<CharacterDefinition, Character>
{
    MissionDatabase missionDatabase;
    GameEventManager gameEventManager;
    RankDatabase rankDatabase;

    [JsonSerializable("entities", JsonOption.Container, typeof(Character))]
    public override List<Character> Entities { get { return entities; } set { entities = value; } }

    public event MissionManager.MissionCompleteHandler MissionComplete;

    /// <summary>
    /// A new character gets three missions and its default outfit. Its missions are then ended, so
    /// they stay idle until the character becomes current.
    /// </summary>
    protected override void EntityCreated(Character entity)
    {
        entity.Missions.SetDatabaseAndEventManager(missionDatabase, gameEventManager);
        entity.Missions.CreateMission(false);
        entity.Missions.CreateMission(false);
        entity.Missions.CreateMission(true);
        entity.ApplyOutfit();
        entity.Missions.End();
    }

    public void SetMissionAndGameEventManagers(MissionDatabase missionDatabase, GameEventManager gameEventManager, RankDatabase rankDatabase)
    {
        this.missionDatabase = missionDatabase;
        this.gameEventManager = gameEventManager;
        this.rankDatabase = rankDatabase;
    }

    protected override void CurrentChanged(Character current, Character old)
    {
        if (old != null)
        {
            old.Missions.End();
            old.Missions.MissionComplete -= HandleMissionComplete;
            old.IsRankMaxedOutChanged -= CharacterMaxedOutChanged;
        }

        // CheckForMaxedOut runs before the subscription, so a change it causes goes unheard; the
        // direct call then applies the current flag once.
        if (current != null)
        {
            current.Missions.ValidateCurrentMissions();
            current.CheckForMaxedOut(rankDatabase);
            current.IsRankMaxedOutChanged += CharacterMaxedOutChanged;
            CharacterMaxedOutChanged(current);
        }
    }

    void CharacterMaxedOutChanged(Character character)
    {
        if (!character.IsRankMaxedOut)
        {
            character.Missions.Begin();
            character.Missions.MissionComplete += HandleMissionComplete;
        }
        else
        {
            character.Missions.End();
            character.Missions.MissionComplete -= HandleMissionComplete;
        }
    }

    void HandleMissionComplete(MissionManager manager, Mission mission)
    {
        if (MissionComplete != null)
            MissionComplete(manager, mission);
    }

    /// <summary>
    /// Requires a current character.
    /// </summary>
    public void GameStarted(Game game)
    {
        Current.Missions.GameStated(game);
    }

	/// <summary>
	/// Loaded characters also get the mission database and event manager attached.
	/// </summary>
	protected override void OnInitialize(EntityDatabase<CharacterDefinition> database)
	{
		for (int i = 0; i < entities.Count; i++)
		{
			entities[i].Missions.SetDatabaseAndEventManager(missionDatabase, gameEventManager);
		}
	}
	
	/// <summary>
	/// Returns 0 when there are no characters; GetRank may set a character's cap along the way.
	/// </summary>
	public int GetMaximumRankOfAnyCharacter(RankDatabase rankDatabase)
	{
		int max = 0;
		for (int i = 0; i < entities.Count; i++)
		{
			max = Mathf.Max(max, entities[i].GetRank(rankDatabase).rank);
		}
		return max;
	}
	
	
	/// <summary>
	/// Matches by partial identifier and returns true even when the character is already owned. It
	/// creates, selects and saves the character only when it is not owned, and it works on the
	/// director's character manager rather than on this instance.
	/// </summary>
	public bool TryHandleIAPPurchase(GameDirector director, InAppProduct product)
	{
	    foreach(CharacterDefinition ch in director.characterDatabase.entities)
	    {
	        if (ch.PartialIAPIdentifier == product.TactileInfo.PartialIdentifier)
            {
	            if (director.UserSettings.Characters.GetEntityFromDefinition(ch) == null)
	            {
	                director.UserSettings.Characters.Current = director.UserSettings.Characters.Create(ch);
	                director.UserSettings.Save();
	            }
	            return true;
	        }
	    }
	    return false;
	}

    /// <summary>
    /// Uses each character's own rank cap and returns true as soon as one character reaches rank
    /// 74.
    /// </summary>
    public bool IsAnyCharacterMaxedOut(RankDatabase rankDatabase)
    {
        for(int i = 0; i < entities.Count; i++)
        {
            var rank = entities[i].GetRank(rankDatabase);
            if (entities[i].IsCharacterRankMaxedOut(rank))
            {
                return true;
            }
        }
        return false;
    }
}
