/*
 * Tracks progress toward one mission definition. While started it listens to game events, turns
 * events matching the objective into progress by that objective's rules, and raises
 * ProgressChanged whenever the value actually changes.
 */
using System;
using UnityEngine;

public class Mission
{
	public event Action<Mission> ProgressChanged;

	[JsonSerializable("id")]
	public string ID {get;set;}
	
	private MissionDefinition definition;
	public MissionDefinition Definition
	{
		get
		{
			return this.definition;
		}
		set
		{
			this.definition = value;
			this.ID = this.definition.ID;
		}
	}

	private int progress;
	
	[JsonSerializable("progress")]
	public int Progress
	{
		get
		{
			return this.progress;
		}
		set
		{
			// Equal values return early, so ProgressChanged fires only on a real change.
			if (this.progress == value)
				return;
			
			this.progress = value;			
			
			if (this.ProgressChanged != null)
				this.ProgressChanged(this);
		}
	}
	
	public bool IsComplete
	{
		get
		{
			return this.Progress >= this.Definition.Goal;
		}
	}			
	
	public Mission()
	{
		this.progress = 0;
	}
	
	public void Started(MissionManager manager)
	{
		// Removing first keeps a repeated Started from subscribing twice.
		manager.EventManager.OnEvent -= this.HandleManagerEventManagerOnEvent;
		manager.EventManager.OnEvent += this.HandleManagerEventManagerOnEvent;
	}
	
	public void Ended(MissionManager manager)
	{
		manager.EventManager.OnEvent -= this.HandleManagerEventManagerOnEvent;
	}
	
	public string FormattedProgress
	{
		get
		{
			if (this.Definition.Objective == GameEventType.PickupAllPowerups)
			{
				int itemsPickedUp = 0;
				// Counts the set bits among the five lowest; progress 22 (binary 10110) shows as
				// 3/5.
				for (int i = 0; i < 5; i++)
					if ((this.progress & (1 << i)) == (1 << i))
						itemsPickedUp++;
				
				return string.Format("{0}/{1}", itemsPickedUp, 5);
			}
			else if (this.Definition.Objective == GameEventType.DieAt)
			{
				return string.Empty;
			}
			else
			{
				return string.Format("{0}/{1}", Language.FormatNumber(this.progress), Language.FormatNumber(this.Definition.Goal));
			}
		}
	}

	public void GameStarted(Game game)
	{
		if (this.definition.acrossSessions)
			return;
		
		// Writes the field directly, so no ProgressChanged is raised.
		this.progress = 0;
	}
	
	private void HandleManagerEventManagerOnEvent(GameEventManager manager, GameEventType gameEvent, int amount, bool isAbsolute)
	{
		if (gameEvent != Definition.Objective)
			return;
		
		if (IsComplete)
			return;
		
		if (Definition.Objective == GameEventType.PickupAllPowerups)
		{
			// Each event ORs in one or more bits, and the goal of 31 is met once all five low bits
			// are set.
			Definition.Goal = 31;
			Progress |= amount;
		}
		else if (Definition.Objective == GameEventType.DieAt)
		{
			// A value from Goal to Goal+100 completes the mission, anything else drops progress to
			// 0: with Goal 500, 550 gives 500 and 620 gives 0.
			Progress = (amount >= Definition.Goal && amount <= (Definition.Goal + 100)) ? Definition.Goal : 0;
		}
		else if (isAbsolute)
		{
			Progress = amount;
		}
		else
		{
			Progress   += amount;
		}
	}
	
	public float Percentage
	{
		get
		{
			// The ratio of progress to goal, a fraction for in-range progress (1 or more when
			// complete).
			return (float) this.Progress / (float) this.Definition.Goal;
		}
	}
}
