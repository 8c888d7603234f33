/*
 * Drives level construction by feeding modules to a ModuleGameElementSpawner from a stack of
 * LevelModuleSpawner objects, where the top one is always the active source. The base level,
 * pushed in the constructor with a count of 0, supplies modules without limit. Levels pushed later
 * supply a set number of modules and are popped once that number is used. Reset drops all pushed
 * levels and rewinds the base one, returning its first module.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameLevelSpawner
{
	private ModuleDatabase moduleDatabase;
	
	private ModuleGameElementSpawner moduleGameElementSpawner;
    private Stack<LevelModuleSpawner> levelModuleSpawners;

	public GameLevelSpawner(Game game, GameElementDatabase gameElements, Level level, ModuleDatabase moduleDatabase, Vector3 startSpawnLocation, float minX, float maxX, int staticGeometryPoolSize)
	{
		this.moduleDatabase = moduleDatabase;

        this.levelModuleSpawners = new Stack<LevelModuleSpawner>();
        this.PushLevel(level, 0);

		this.moduleGameElementSpawner = new ModuleGameElementSpawner(game, gameElements, startSpawnLocation, minX, maxX, staticGeometryPoolSize);
        // For a top level with MaxModuleCount 3, calls return its modules while the count goes 2,
        // 1, 0; at 0 it is popped after its third module is taken. A count of 0 is never
        // decremented, so that level stays until popped directly.
        this.moduleGameElementSpawner.ModuleFeeder = (counter) =>
		{
			Module module = this.LevelModuleSpawner.GetNextModule();

            if (this.LevelModuleSpawner.MaxModuleCount > 0)
            {
                this.LevelModuleSpawner.MaxModuleCount -= 1;
                if(this.LevelModuleSpawner.MaxModuleCount == 0)
                {
                    this.PopLevel();
                }
            }
            return module;
		};
	}

	public ModuleGameElementSpawner ModuleGameElementSpawner
	{
		get
		{
			return this.moduleGameElementSpawner;
		}
	}

    public LevelModuleSpawner LevelModuleSpawner
    {
        get
        {
            // Stack.Peek throws on an empty stack, so the base level has to stay on the stack.
            return this.levelModuleSpawners.Peek();
        }
    }

    public void PushLevel(Level level, int maxModuleCount)
    {
        var levelModuleSpawner = new LevelModuleSpawner();
        levelModuleSpawner.SetLevel(level);
        levelModuleSpawner.SetModuleDatabase(this.moduleDatabase);
        levelModuleSpawner.MaxModuleCount = maxModuleCount;
        this.levelModuleSpawners.Push(levelModuleSpawner);
    }

    public Level PopLevel()
    {
        LevelModuleSpawner popped = this.levelModuleSpawners.Pop();
        return popped.Level;
    }

    public void PopAllCustomLevels()
    {
        // Stops at one entry, keeping the base level pushed by the constructor.
        while (this.levelModuleSpawners.Count > 1)
        {
            this.PopLevel();
        }
    }

	public void Update(Camera camera, float currentPosition)
    {
        this.moduleGameElementSpawner.Update(camera, currentPosition);
    }

	public float BottomAnchor
	{
		get
		{
			return this.moduleGameElementSpawner.BottomAnchor;
		}
	}

	public Module Reset()
	{
        PopAllCustomLevels();

		this.LevelModuleSpawner.Reset();
		// Takes the first module and then resets again, so the next GetNextModule returns that
		// same first module.
		Module firstModule = this.LevelModuleSpawner.GetNextModule();

		this.LevelModuleSpawner.Reset();
		this.moduleGameElementSpawner.Clear();

		return firstModule;
	}

	public Vector3 CurrentStartAnchor
	{
		get
		{
			return this.moduleGameElementSpawner.CurrentStartAnchor;
		}
	}

	public bool HasCurrentStartAnchor {
		get {
			return this.moduleGameElementSpawner.HasCurrentStartAnchor;
		}
	}

	public ModuleGameElementSpawner GameElementSpawner
	{
		get
		{
			return this.moduleGameElementSpawner;
		}
	}
}
