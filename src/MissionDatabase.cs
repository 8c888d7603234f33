/*
 * Scene component holding mission definitions, with lookup by exact ID and creation of new
 * definitions numbered after the highest numeric ID.
 */
using UnityEngine;
using System.Collections.Generic;

public class MissionDatabase : MonoBehaviour
{
    public List<MissionDefinition> missions = new List<MissionDefinition>();

	public MissionDefinition Get(string id)
	{
		for (int i=0;i<missions.Count;i++)
		{
			MissionDefinition missionDefinition = missions[i];
			
			if (missionDefinition.ID == id)
				return missionDefinition;
			
		}
		
		return null;
	}
	
	private string FindNextID()
	{
		int itemId = 0;
		foreach (MissionDefinition	mission in missions)
		{
			int newId;
			if(int.TryParse(mission.ID,out newId))
				itemId = Mathf.Max(itemId,newId);
		}
		// Non-numeric IDs are skipped: IDs 3, 7 and abc yield 8, and an empty list yields 1.
		itemId++;
		return itemId.ToString();
	}
	
	public MissionDefinition CreateNew(string title,string description)
	{
		
		MissionDefinition mission = new MissionDefinition();
				
		mission.ID = FindNextID();
		mission.Order = 0;
		mission.Title = title;
		mission.Description  = description;
		
		// The new definition is returned without being added to missions.
		return mission;
	}
}
