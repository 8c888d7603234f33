/*
 * Keeps a list of active missions and the IDs of completed ones, both serialized, and supplies new
 * missions from the database as old ones are resolved. Begin fills the active list up to three,
 * trying for one level-up mission, and hooks every mission to the event manager and to the
 * progress handler; End unhooks them. A mission that reaches its goal raises MissionComplete but
 * stays active until ResolveMissionAndCreateNew or CompleteMission removes it and records its ID.
 * SetDatabaseAndEventManager must be called before any method that reads definitions or starts
 * missions.
 */
using UnityEngine;
using System.Collections.Generic;

public class MissionManager
{        
	public delegate void MissionCompleteHandler(MissionManager manager, Mission mission);
    public event MissionCompleteHandler MissionComplete;
	
	private MissionDatabase database;
	
	/// <summary>
	/// Used as a set: key and value are both the mission ID.
	/// </summary>
	[JsonSerializable("completedMissions", JsonOption.Container, typeof(string))]
	public Dictionary<string,string> CompletedMissions {get;set;}
	
	private GameEventManager eventManager;
	public GameEventManager EventManager {get{return this.eventManager;}}

	public delegate bool MissionEvaluatorHandler(MissionDefinition missionDefinition);
	/// <summary>
	/// Optional filter; when set, definitions it rejects are never offered.
	/// </summary>
	public MissionEvaluatorHandler MissionEvaluator;

	[JsonSerializable("activeMissions", JsonOption.Container, typeof(Mission))]
	public List<Mission> ActiveMissions  { get; set; }
	
	public MissionManager()
	{
		this.ActiveMissions  = new List<Mission>();
        this.CompletedMissions = new Dictionary<string,string>();
	}

	public void SetDatabaseAndEventManager(MissionDatabase database, GameEventManager eventManager)
	{
		this.database     = database;
		this.eventManager = eventManager;
	}

	public void ValidateCurrentMissions()
	{
		for (int i=0;i<this.ActiveMissions.Count;i++)
		{
			Mission mission = this.ActiveMissions [i];
			
			MissionDefinition missionDefinition = this.database.Get(mission.ID);
			if (missionDefinition == null)
			{
				// Decrementing i makes the loop revisit the slot the next mission slid into.
				this.ActiveMissions.RemoveAt(i--);
				continue;
			}
			
			mission.Definition = missionDefinition;
		}
	}
	
	public void Begin()
	{
		this.ValidateCurrentMissions();

		if (this.ActiveMissions .Count < 3)
		{
			// Asked for a level-up mission, GetNextMission may still fall back to a normal one.
			if (!this.IsLevelUpMissionActive())			
				this.CreateMission(true);
			
			while (this.ActiveMissions.Count < 3)
			{
				// CreateMission can return null when no normal mission is available; the loop
				// then stops rather than adding a null entry.
				Mission mission = this.CreateMission(false);	
				if (mission == null)
					break;
				// Each new normal mission is moved to the front, ahead of the level-up one.
				this.ActiveMissions.Remove(mission);
				this.ActiveMissions.Insert(0,mission);
			}
		}
		
		for (int i=0;i<this.ActiveMissions.Count;i++)
		{
			Mission mission = this.ActiveMissions [i];
			
			MissionDefinition missionDefinition = this.database.Get(mission.ID);	
			mission.Definition = missionDefinition;
			mission.Started(this);	
			// Removing before adding keeps a single subscription, even for missions that
			// CreateMission already subscribed.
			mission.ProgressChanged -= this.HandleMissionProgressChanged;
			mission.ProgressChanged += this.HandleMissionProgressChanged;
		}
	}
	
	public void End()
	{
		for (int i=0;i<this.ActiveMissions.Count;i++)
		{
			Mission mission = this.ActiveMissions [i];	
			mission.Ended(this);
			mission.ProgressChanged -= this.HandleMissionProgressChanged;
		}
	}

	private bool IsLevelUpMissionActive()
	{
		// Relies on every active mission having a Definition, which ValidateCurrentMissions sets
		// just before this in Begin.
		for (int i=0;i<this.ActiveMissions.Count;i++)
			if (this.ActiveMissions[i].Definition.IsLevelUpMission)
				return true;
			
		return false;
	}
	
	private bool IsMissionDefinitionActive(MissionDefinition missionDefinition)
	{
		// Compares references, so only the exact database instance counts as active.
		foreach (Mission mission in this.ActiveMissions)
			if (mission.Definition == missionDefinition)
				return true;
	
		return false;
	}

	private int OrderMethod(MissionDefinition x, MissionDefinition y)
	{
		return x.Order.CompareTo(y.Order);
	}
	
	private MissionDefinition GetNextMission(bool favoriteLevelUpMissions)
	{
		List<MissionDefinition> availabledMissions = new List<MissionDefinition>();
		// The first empty pass clears completed missions of the requested kind and tries again;
		// the second empty pass switches to normal missions, which get the same two passes before
		// null is returned.
		bool guard = false;
		
		while (true)
		{
			availabledMissions.Clear();
			
			foreach (MissionDefinition missionDefinition in this.database.missions)
			{
				if (this.CompletedMissions.ContainsKey(missionDefinition.ID))
					continue;
				
				if (this.IsMissionDefinitionActive(missionDefinition))
					continue;
				
				if (missionDefinition.IsLevelUpMission != favoriteLevelUpMissions)
					continue; 
				
				if (this.MissionEvaluator != null && !this.MissionEvaluator(missionDefinition))
					continue;
				
				availabledMissions.Add(missionDefinition);
			}
			
			if (availabledMissions.Count > 0)
				break;
			
			foreach (MissionDefinition md in database.missions)
				if (md.IsLevelUpMission == favoriteLevelUpMissions)
					if (CompletedMissions.ContainsKey(md.ID))
						CompletedMissions.Remove(md.ID);
			
			if (guard)
			{
				if (!favoriteLevelUpMissions)
					break;
				favoriteLevelUpMissions = false;		
				guard = false;
				continue;
			}
			
			guard = true;
		};
		
		// The lowest Order wins; List.Sort is unstable, so among equal Orders the one picked is
		// not fixed.
		availabledMissions.Sort(OrderMethod);
		
		return availabledMissions.Count == 0 ? null : availabledMissions[0];
	}
	
	public Mission CreateMission(bool favoriteLevelUpMissions)
	{
		MissionDefinition definition = this.GetNextMission(favoriteLevelUpMissions);
		if (definition == null)
			return null;

		Mission mission = new Mission();
		mission.Definition = definition;
		this.ActiveMissions.Add(mission);
		
		mission.ProgressChanged += this.HandleMissionProgressChanged;
		mission.Started(this);
		
		return mission;
	}
	
	public Mission ResolveMissionAndCreateNew(Mission mission, bool favoriteLevelUpMissions)
	{
		this.ActiveMissions.Remove(mission);
		mission.ProgressChanged -= this.HandleMissionProgressChanged;
		mission.Ended(this);
		
		
		// The ID is recorded once, even if resolved twice; the replacement may be of the other
		// kind, per the fallback in GetNextMission.
		if (!this.CompletedMissions.ContainsKey(mission.Definition.ID))
		{
			this.CompletedMissions.Add(mission.Definition.ID, mission.Definition.ID);				
		}			
		
		return this.CreateMission(favoriteLevelUpMissions);
	}
	
	/// <summary>
	/// Lets each mission clear progress that is not kept across sessions.
	/// </summary>
	public void GameStated(Game game)
	{
		for (int i=0;i<this.ActiveMissions.Count;i++)
		{
			Mission mission = this.ActiveMissions [i];
			
			mission.GameStarted(game);
		}
	}
	
	private void HandleMissionProgressChanged (Mission obj)
	{
		if (obj.IsComplete)
		{
			// Unsubscribing makes MissionComplete fire once for this mission until something like
			// Begin subscribes it again.
			obj.ProgressChanged -= this.HandleMissionProgressChanged;
			
			if (this.MissionComplete != null)
				this.MissionComplete(this, obj);
		}
	}
	
	private bool enabled;
	public bool Enabled
	{
		get
		{
			return this.enabled;
		}
		set
		{
			// Every mission is detached first, so setting Enabled to true twice still leaves one
			// event subscription each; ProgressChanged hooks are left as they are.
			for (int i=0;i<this.ActiveMissions.Count;i++)
			{
				Mission mission = this.ActiveMissions [i];
				
				mission.Ended(this);
			}
			
			this.enabled = value;
			
			if (this.enabled)
			{
				for (int i=0;i<this.ActiveMissions.Count;i++)
				{
					Mission mission = this.ActiveMissions [i];
					
					mission.Started(this);
				}
			}
		}
	}
	
	public void CompleteOneMission()
	{
		Mission m = null;
		
		// Picks the first incomplete mission; setting its Progress to Goal raises ProgressChanged,
		// and so MissionComplete if the mission is still hooked.
		for (int i=0;i<this.ActiveMissions.Count;i++)
		{
			Mission mission = this.ActiveMissions [i];
			
			if (mission.IsComplete)
				continue;
			
			
			m = mission;
			break;
		}
		
		if (m == null)
			return;
		m.Progress = m.Definition.Goal;
	}
	
	
	public void ActivateAllMissionsDefined()
	{
		for (int i=0;i<this.ActiveMissions.Count;i++)
		{
			Mission mission = this.ActiveMissions [i];
			
			MissionDefinition missionDefinition = this.database.Get(mission.ID);
			if (missionDefinition == null)
			{
				this.ActiveMissions.RemoveAt(i--);
				continue;
			}
			
			mission.Definition = missionDefinition;
		}
		
		// Every definition that is neither completed nor active becomes an active mission,
		// regardless of MissionEvaluator or the three-mission target.
		for (int i=0;i<this.database.missions.Count;i++)
		{
			MissionDefinition definition = this.database.missions [i];
			
			if (this.CompletedMissions.ContainsKey(definition.ID))
				continue;
			
			if (this.IsMissionDefinitionActive(definition))
				continue;
			
			Mission mission = new Mission();
			mission.Definition = definition;
			
			this.ActiveMissions.Add(mission);		
		}
		
		for (int i=0;i<this.ActiveMissions.Count;i++)
		{
			Mission mission = this.ActiveMissions [i];
			
			MissionDefinition missionDefinition = this.database.Get(mission.ID);	
			
			mission.Definition = missionDefinition;
			mission.Started(this);	
			mission.ProgressChanged -= this.HandleMissionProgressChanged;
			mission.ProgressChanged += this.HandleMissionProgressChanged;
		}
	}

	private Mission AddMissionOrGetActive(string id)
	{
		Mission m= null;

		// Unknown IDs return null; known ones reuse the active mission with that ID or append a
		// new one, without subscribing or starting it.
		MissionDefinition definition = this.database.Get(id);

		if (definition == null)
			return null;
		for (int i=0;i<this.ActiveMissions.Count;i++)
		{
			if (this.ActiveMissions[i].ID == id)
			{
				m = this.ActiveMissions[i];
				break;
			}
		}
		if (m == null)
		{
			m = new Mission();
			this.ActiveMissions.Add(m);

		}

		m.Definition = definition;
		return m;
	}

	public void CreateMissionsWithIDs(List<string> ids)
	{
		for (int i=0;i<this.ActiveMissions.Count;i++)
		{
			// Missions whose ID is absent from ids are dropped, with i decremented to revisit the
			// shifted slot; ActivateAllActiveMissions then starts the rest.
			if (!ids.Contains(this.ActiveMissions[i].ID))
			{
				this.ActiveMissions.RemoveAt(i--);
			}
		}
		
		for (int i=0;i<ids.Count;i++)
		{
			AddMissionOrGetActive(ids[i]);
		}
	}
	
	public void ActivateAllActiveMissions()
	{
		for (int i=0;i<this.ActiveMissions.Count;i++)
		{
			Mission mission = this.ActiveMissions [i];
			
			// Every active ID must exist in the database here, as the Definition setter reads the
			// ID of the value it is given.
			MissionDefinition missionDefinition = this.database.Get(mission.ID);	
			
			mission.Definition = missionDefinition;
			mission.Started(this);	
			mission.ProgressChanged -= this.HandleMissionProgressChanged;
			mission.ProgressChanged += this.HandleMissionProgressChanged;
		}
	}
	
	public void CompleteMission(Mission mission)
	{
		// Unlike ResolveMissionAndCreateNew, this neither unhooks the mission nor creates a
		// replacement.
		this.ActiveMissions.Remove(mission);
		
		if (!this.CompletedMissions.ContainsKey(mission.ID))
		{
			this.CompletedMissions.Add(mission.ID, mission.ID);				
		}
	}
}
