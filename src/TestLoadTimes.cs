/*
 * Times start-up loads, each inside its own BasicProfilerTimer using block, so the timer is
 * disposed right after that step. The steps are: the element database prefab with its objects
 * created under this transform, the raw module text asset, the module database built from it with
 * those elements, and the module database loaded as an asset.
 */
using UnityEngine;

public class TestLoadTimes : MonoBehaviour 
{
	private BasicProfiler profiler;

	private GameElementDatabase gameElementDatabase;
	private ModuleDatabase moduleDatabase;

	// Use this for initialization
	void Start () 
	{
		GameElementDatabase elementsDatabase;
		using (new BasicProfilerTimer ("GameElementDatabase")) 
		{
			var elementsDatabaseObject = Resources.Load ("Game/GameElementDatabase", typeof(GameObject)) as GameObject;
			elementsDatabase = elementsDatabaseObject.GetComponent<GameElementDatabase>();
			elementsDatabase.CreateObjects( this.transform,0 );
		}
		
		using (new BasicProfilerTimer ("Resources.Load<TextAsset>")) 
		{
			var t = Resources.Load<TextAsset>("ModuleDatabaseBinary");
		}
		using (new BasicProfilerTimer ("ModuleDatabaseBinary")) 
		{
			moduleDatabase = ModuleDatabase.LoadModuleDatabase("ModuleDatabaseBinary", elementsDatabase);
		}
		using (new BasicProfilerTimer ("ModuleDatabase")) 
		{
			// This replaces the binary-built instance in moduleDatabase.
			moduleDatabase = (ModuleDatabase)Resources.Load( "ModuleDatabase", typeof(ModuleDatabase));
		}

	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
