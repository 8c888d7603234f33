/*
 * Streams level modules and their game elements into the world ahead of the camera and removes
 * them once they fall behind. Each Update derives an x window (minMax) from the camera and lays
 * modules supplied by ModuleFeeder end to end by their anchors. Elements their traits accept spawn
 * at once; the rest wait in pooled ModuleLists until they reach the camera's right frustum edge.
 * Update also despawns elements that ask to leave or fall outside the window, trims the anchor and
 * module queues as play advances, updates live elements and recycles off-screen static meshes.
 * Clear undoes all of this.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModuleGameElementSpawner
{
	private GameElementDatabase gameElements;

	private Vector3 spawnedPosition;

	private Game game;

	/// <summary>
	/// The lowest bottom among live elements, or float.MaxValue when none exist; it is read through
	/// BottomAnchor.
	/// </summary>
	private float bottom = float.MaxValue;

	private int moduleCounter;

	private Vector3 startSpawnLocation;

	private BetterList<GameElementTraits> spawnedElements;

	/// <summary>
	/// Anchor points ordered by x, made of module starts and camera-location elements; the front
	/// entry is CurrentStartAnchor.
	/// </summary>
	private List<Vector3> cameraLocations;

	private BetterList<ModuleGameElementSpawner.ModuleInfo> currentModules;

	private SerializerHelper serializer;

	/// <summary>
	/// Pool of reusable ModuleList objects, while spawnedModules holds the lists still waiting to
	/// spawn deferred elements.
	/// </summary>
	private BetterList<ModuleGameElementSpawner.ModuleList> moduleLists;

	private BetterList<ModuleGameElementSpawner.ModuleList> spawnedModules;

	/// <summary>
	/// Inactive StaticGeometry objects ready for reuse, while staticGeometry holds the ones in the
	/// scene.
	/// </summary>
	private BetterList<ModuleGameElementSpawner.StaticGeometry> staticGeometryPool;

	private BetterList<ModuleGameElementSpawner.StaticGeometry> staticGeometry;

	private float minX;

	private float maxX;

	private Vector2 minMax;

	private Vector3 cameraPosition;

	private Vector2 rightFrustrumEdge2DPerp;

	private Module lastSpawnedModule;

	private Bounds lastSpawnedModuleBoundingBox;

	private Vector3 lastSpawnedModuleRightMostPosition;

	private Vector2 camToElementCorner2D;

	private Vector3 center;

	private Vector3 size;

	private Vector3 position;

	public ModuleGameElementSpawner(Game game, GameElementDatabase gameElements, Vector3 startSpawnLocation, float minX, float maxX, int staticGeometryPoolSize)
	{
		this.game = game;
		this.spawnedElements = new BetterList<GameElementTraits>();
		this.gameElements = gameElements;
		this.cameraLocations = new List<Vector3>();
		this.currentModules = new BetterList<ModuleGameElementSpawner.ModuleInfo>();
		this.spawnedModules = new BetterList<ModuleGameElementSpawner.ModuleList>();
		this.serializer = new SerializerHelper();
		this.staticGeometryPool = new BetterList<ModuleGameElementSpawner.StaticGeometry>();
		this.staticGeometry = new BetterList<ModuleGameElementSpawner.StaticGeometry>();
		this.moduleLists = new BetterList<ModuleGameElementSpawner.ModuleList>();
		// Twenty lists are preallocated, and GetModuleList creates more on demand.
		for (int i = 0; i < 20; i++)
		{
			this.moduleLists.Add(new ModuleGameElementSpawner.ModuleList());
		}
		for (int j = 0; j < staticGeometryPoolSize; j++)
		{
			this.CreateStaticGeometry();
		}
		// Clear reads neither minX nor maxX, so it can run before they are assigned.
		this.Clear(startSpawnLocation);
		this.minX = minX;
		this.maxX = maxX;
	}

	/// <summary>
	/// Pops the last pooled list, or a new one when the pool is empty, and empties its elements so
	/// no stale entries carry over.
	/// </summary>
	public ModuleGameElementSpawner.ModuleList GetModuleList()
	{
		if (this.moduleLists.size == 0)
		{
			this.moduleLists.Add(new ModuleGameElementSpawner.ModuleList());
		}
		ModuleGameElementSpawner.ModuleList result = this.moduleLists[this.moduleLists.size - 1];
		this.moduleLists.RemoveAt(this.moduleLists.size - 1);
		result.elements.Clear();
		return result;
	}

	public void ReleaseModuleList(ModuleGameElementSpawner.ModuleList ml)
	{
		this.moduleLists.Add(ml);
	}

	private void CreateStaticGeometry()
	{
		ModuleGameElementSpawner.StaticGeometry staticGeometry = new ModuleGameElementSpawner.StaticGeometry();
		staticGeometry.Initialize(this.gameElements.AtlasMaterial);
		this.staticGeometryPool.Add(staticGeometry);
	}

	private ModuleGameElementSpawner.StaticGeometry GetStaticGeometry()
	{
		if (this.staticGeometryPool.size == 0)
		{
			this.CreateStaticGeometry();
		}
		int index = this.staticGeometryPool.size - 1;
		ModuleGameElementSpawner.StaticGeometry result = this.staticGeometryPool[index];
		this.staticGeometryPool.RemoveAt(index);
		return result;
	}

	private void ReleaseStaticGeometry(ModuleGameElementSpawner.StaticGeometry staticGeometry)
	{
		staticGeometry.Release();
		this.staticGeometryPool.Add(staticGeometry);
	}

	public void Clear()
	{
		this.Clear(this.startSpawnLocation);
	}

	/// <summary>
	/// Each element gets GameExited before it goes back to the database. Module lists and static
	/// geometry return to their pools, and spawning restarts at startSpawnLocation with module
	/// counter zero.
	/// </summary>
	public void Clear(Vector3 startSpawnLocation)
	{
		this.bottom = float.MaxValue;
		for (int i = 0; i < this.spawnedElements.size; i++)
		{
			GameElementTraits gameElementTraits = this.spawnedElements[i];
			gameElementTraits.GameExited(this.game);
			this.gameElements.DespawnElement(gameElementTraits);
		}
		this.spawnedElements.Clear();
		this.spawnedPosition = Vector3.zero;
		this.moduleCounter = 0;
		this.cameraLocations.Clear();
		this.startSpawnLocation = startSpawnLocation;
		this.currentModules.Clear();
		for (int j = 0; j < this.spawnedModules.size; j++)
		{
			this.ReleaseModuleList(this.spawnedModules[j]);
		}
		this.spawnedModules.Clear();
		this.lastSpawnedModule = null;
		this.spawnedPosition = startSpawnLocation;
		for (int k = 0; k < this.staticGeometry.size; k++)
		{
			this.ReleaseStaticGeometry(this.staticGeometry[k]);
		}
		this.staticGeometry.Clear();
	}

	public Vector2 MinMaxAdjust { get; set; }

	public void Update(Camera camera, float position)
	{
		this.cameraPosition = camera.transform.position;
		// The window follows the camera's x: a camera at 100 with minX -20, maxX 60 and no
		// adjustment gives minMax (80, 160). Modules spawn up to minMax.y, and static geometry is
		// dropped behind minMax.x.
		this.minMax.x = this.cameraPosition.x + this.minX + this.MinMaxAdjust.x;
		this.minMax.y = this.cameraPosition.x + this.maxX + this.MinMaxAdjust.y;
		// Mathf.Deg2Rad converts degrees to radians. The right frustum edge is direction
		// (tan(fov/2)*aspect, 0, 1) rotated by the camera, and its perpendicular (-z, x) is used
		// in the XZ plane to test which side of that edge a point lies on.
		float halfFovTangent = Mathf.Tan(game.gameCamera.camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
		Vector3 rightEdgeDirection = game.gameCamera.camera.transform.rotation * new Vector3(halfFovTangent * game.gameCamera.Aspect, 0f, 1f);
		this.rightFrustrumEdge2DPerp.x = -rightEdgeDirection.z;
		this.rightFrustrumEdge2DPerp.y = rightEdgeDirection.x;
		// Spawning needs this frame's window and frustum edge, so it runs after they are computed;
		// removal then also checks elements spawned this frame.
		this.SpawnModules(camera);
		this.RemoveElements(camera);
		this.UpdateModuleInfo(position);
		this.UpdateCameraLocations(position);
		this.UpdateElements();
		this.UpdateStaticGeometry();
	}

	public bool DrawBoxes { get; set; }

	/// <summary>
	/// Shifts the module's stored bounds so its start anchor lands on spawnedPosition. The height
	/// is stretched to 100000 so vertical extent never keeps the module out of view, and the
	/// right-most point is the middle of its right face.
	/// </summary>
	private void CalcModuleBoundingBoxes()
	{
		if (this.lastSpawnedModule == null)
		{
			return;
		}
		this.lastSpawnedModuleBoundingBox = new Bounds(this.lastSpawnedModule.bounds.center + this.spawnedPosition - this.lastSpawnedModule.startAnchor, this.lastSpawnedModule.bounds.size);
		this.lastSpawnedModuleBoundingBox.size = new Vector3(this.lastSpawnedModuleBoundingBox.size.x, 100000f, this.lastSpawnedModuleBoundingBox.size.z);
		this.lastSpawnedModuleRightMostPosition = new Vector3(this.lastSpawnedModuleBoundingBox.max.x, this.lastSpawnedModuleBoundingBox.center.y, this.lastSpawnedModuleBoundingBox.center.z);
	}

	/// <summary>
	/// Keeps pulling modules until the feeder returns null or a module starts at or beyond the
	/// window's right edge. That module stays in lastSpawnedModule for later frames.
	/// </summary>
	private void SpawnModules(Camera camera)
	{
		while (true)
		{
			if (this.lastSpawnedModule == null)
			{
				this.lastSpawnedModule = this.ModuleFeeder(this.moduleCounter);
				this.CalcModuleBoundingBoxes();
			}
			if (this.lastSpawnedModule == null)
			{
				return;
			}
			// A module whose right side is already left of the viewport is not spawned. Instead it
			// is moved right by its own anchor span, repeatedly, until part of it is visible;
			// moduleCounter does not change here.
			while (camera.WorldToViewportPoint(this.lastSpawnedModuleRightMostPosition).x < 0f)
			{
				Vector3 skipOffset = this.lastSpawnedModule.endAnchor - this.lastSpawnedModule.startAnchor;
				skipOffset.z = 0f;
				this.spawnedPosition += skipOffset;
				this.CalcModuleBoundingBoxes();
			}
			Vector3 min = this.lastSpawnedModuleBoundingBox.min;
			if (min.x >= this.minMax.y)
			{
				break;
			}
			// Camera locations and module info use spawnedPosition + startAnchor, while the
			// ModuleList origin that places elements and static meshes uses spawnedPosition -
			// startAnchor.
			this.cameraLocations.Add(this.spawnedPosition + this.lastSpawnedModule.startAnchor);
			this.currentModules.Add(new ModuleGameElementSpawner.ModuleInfo
			{
				module = this.lastSpawnedModule,
				position = this.spawnedPosition + this.lastSpawnedModule.startAnchor
			});
			ModuleGameElementSpawner.ModuleList moduleList = this.GetModuleList();
			moduleList.module = this.lastSpawnedModule;
			moduleList.position = this.spawnedPosition - this.lastSpawnedModule.startAnchor;
			moduleList.moduleIndex = this.moduleCounter;
			this.moduleCounter++;
			for (int i = 0; i < this.lastSpawnedModule.elements.Count; i++)
			{
				SerializedGameElement serializedGameElement = this.lastSpawnedModule.elements[i];
				GameElementPool pool = serializedGameElement.pool;
				if (pool != null)
				{
					// Elements are considered only for modules without static meshes. Passing
					// float.MaxValue asks the trait whether the element spawns regardless of x.
					// Accepted elements spawn now, with their right edge as positionMax, and the
					// rest wait in the list.
					if (this.lastSpawnedModule.staticMeshes == null || this.lastSpawnedModule.staticMeshes.Length <= 0)
					{
						if (pool.Trait.ShouldSpawn(ref this.minMax, float.MaxValue))
						{
							float positionMax = serializedGameElement.center.x + moduleList.position.x + serializedGameElement.size.x * 0.5f;
							this.AddElement(serializedGameElement, ref positionMax, ref moduleList.position, moduleList.moduleIndex);
						}
						else
						{
							moduleList.elements.Add(serializedGameElement);
						}
					}
				}
			}
			if (this.lastSpawnedModule.staticMeshes != null)
			{
				for (int j = 0; j < this.lastSpawnedModule.staticMeshes.Length; j++)
				{
					ModuleGameElementSpawner.StaticGeometry staticGeometry = this.GetStaticGeometry();
					staticGeometry.Spawn(moduleList.position, this.lastSpawnedModule.staticMeshes[j]);
					this.staticGeometry.Add(staticGeometry);
				}
			}
			this.spawnedModules.Add(moduleList);
			// The next module starts at this one's end anchor; z is zeroed so modules chain only
			// in x and y.
			Vector3 moduleOffset = this.lastSpawnedModule.endAnchor - this.lastSpawnedModule.startAnchor;
			moduleOffset.z = 0f;
			this.spawnedPosition += moduleOffset;
			this.lastSpawnedModule = null;
		}
		// Lists whose deferred elements have all spawned go back to the pool, and k-- revisits the
		// entry shifted into slot k.
		for (int k = 0; k < this.spawnedModules.size; k++)
		{
			ModuleGameElementSpawner.ModuleList spawnedModuleList = this.spawnedModules[k];
			if (this.UpdateModuleList(spawnedModuleList))
			{
				this.ReleaseModuleList(spawnedModuleList);
				this.spawnedModules.RemoveAt(k--);
			}
		}
	}

	/// <summary>
	/// Spawns deferred elements in list order and stops at the first one its trait rejects, so
	/// later elements wait even if they would pass. The test corner is the left x edge at the far z
	/// side; with center 10, list x 200 and size 4, x is 208 and positionMax 212. An element spawns
	/// when that corner lies on the positive side of the frustum-edge perpendicular. Returns true
	/// once the list is empty.
	/// </summary>
	private bool UpdateModuleList(ModuleGameElementSpawner.ModuleList list)
	{
		for (int i = 0; i < list.elements.size; i++)
		{
			SerializedGameElement serializedGameElement = list.elements[i];
			this.center = serializedGameElement.center;
			this.size = serializedGameElement.size;
			this.position.x = this.center.x + list.position.x - this.size.x * 0.5f;
			bool shouldSpawn = serializedGameElement.pool.Trait.ShouldSpawn(ref this.minMax, this.position.x);
			if (!shouldSpawn)
			{
				break;
			}
			float positionMax = this.position.x + this.size.x;
			this.position.z = this.center.z + list.position.z + this.size.z * 0.5f;
			this.camToElementCorner2D.x = this.position.x - this.cameraPosition.x;
			this.camToElementCorner2D.y = this.position.z - this.cameraPosition.z;
			bool isRightOfFrustumEdge = this.rightFrustrumEdge2DPerp.x * this.camToElementCorner2D.x + this.rightFrustrumEdge2DPerp.y * this.camToElementCorner2D.y > 0f;
			if (isRightOfFrustumEdge)
			{
				this.AddElement(serializedGameElement, ref positionMax, ref list.position, list.moduleIndex);
				// Stepping i back keeps the next element from being skipped after a removal.
				list.elements.RemoveAt(i--);
			}
		}
		return list.elements.size == 0;
	}

	private void AddElement(SerializedGameElement serializedGameElement, ref float positionMax, ref Vector3 position, int moduleIndex)
	{
		GameElementTraits gameElementTraits = this.gameElements.SpawnElement(serializedGameElement);
		gameElementTraits.UpdatePositionAndRotation(serializedGameElement, ref position);
		// The element's bottom in world y. The overall bottom only decreases here, and
		// CalculateBottom rebuilds it after removals.
		gameElementTraits.bottom = serializedGameElement.position.y - serializedGameElement.size.y + position.y;
		// Stores the gap from the transform to the right edge, so RemoveElements can rebuild the
		// edge after the element moves.
		gameElementTraits.offsetToBoundsCenter = positionMax - gameElementTraits._transform.position.x;
		this.bottom = Mathf.Min(this.bottom, gameElementTraits.bottom);
		gameElementTraits.UpdateFromSerializedGameElement(serializedGameElement, this.serializer);
		if (DebugView.EnableGameElements)
		{
			gameElementTraits.gameObject.SetActive(true);
		}
		this.spawnedElements.Add(gameElementTraits);
		gameElementTraits.EnterGame(this.game, moduleIndex);
		// Camera-location elements join the anchor list, which is re-sorted by x so the front
		// stays the leftmost.
		if (gameElementTraits.Pool.isCameraLocation)
		{
			this.cameraLocations.Add(gameElementTraits._transform.position);
			this.cameraLocations.Sort(new Comparison<Vector3>(ModuleGameElementSpawner.SortCameraLocations));
		}
	}

	private static int SortCameraLocations(Vector3 a, Vector3 b)
	{
		return a.x.CompareTo(b.x);
	}

	/// <summary>
	/// Removes elements that ask to be despawned or that their trait places outside the window,
	/// measured at their right edge. A removed slot is refilled with the last element and i steps
	/// back so that element is checked too, which means list order is not kept.
	/// </summary>
	private void RemoveElements(Camera camera)
	{
		bool anyRemoved = false;
		for (int i = 0; i < this.spawnedElements.size; i++)
		{
			GameElementTraits gameElementTraits = this.spawnedElements[i];
			float positionMax = gameElementTraits._transform.position.x + gameElementTraits.offsetToBoundsCenter;
			if ((gameElementTraits != null && gameElementTraits.WantsToBeDespawned) || gameElementTraits.ShouldDespawn(ref this.minMax, positionMax))
			{
				this.spawnedElements[i] = this.spawnedElements[this.spawnedElements.size - 1];
				this.spawnedElements.RemoveAt(this.spawnedElements.size - 1);
				i--;
				gameElementTraits.GameExited(this.game);
				this.gameElements.DespawnElement(gameElementTraits);
				anyRemoved = true;
			}
		}
		if (anyRemoved)
		{
			// The bottom is rebuilt only when something was removed, since a removed element may
			// have been the lowest.
			this.CalculateBottom();
		}
	}

	private void UpdateElements()
	{
		for (int i = 0; i < this.spawnedElements.size; i++)
		{
			GameElementTraits gameElementTraits = this.spawnedElements[i];
			gameElementTraits.GameUpdated();
		}
	}

	private void CalculateBottom()
	{
		this.bottom = float.MaxValue;
		for (int i = 0; i < this.spawnedElements.size; i++)
		{
			this.bottom = Mathf.Min(this.bottom, this.spawnedElements[i].bottom);
		}
	}

	/// <summary>
	/// Drops the front anchor once position passes the second entry's x, at most one per frame;
	/// this method never empties the list.
	/// </summary>
	private void UpdateCameraLocations(float position)
	{
		if (this.cameraLocations.Count <= 1)
		{
			return;
		}
		if (position > this.cameraLocations[1].x)
		{
			this.cameraLocations.RemoveAt(0);
		}
	}

	/// <summary>
	/// Applies the same one-step-per-frame trimming to module start positions, which moves
	/// CurrentModule forward.
	/// </summary>
	private void UpdateModuleInfo(float position)
	{
		if (this.currentModules.size <= 1)
		{
			return;
		}
		if (position > this.currentModules[1].position.x)
		{
			this.currentModules.RemoveAt(0);
		}
	}

	/// <summary>
	/// Geometry is dropped once its box lies wholly left of minMax.x, and i-- keeps the next entry
	/// from being skipped.
	/// </summary>
	private void UpdateStaticGeometry()
	{
		for (int i = 0; i < this.staticGeometry.size; i++)
		{
			if (this.staticGeometry[i].OutOfView(ref this.minMax))
			{
				this.ReleaseStaticGeometry(this.staticGeometry[i]);
				this.staticGeometry.RemoveAt(i--);
			}
		}
	}

	public float BottomAnchor
	{
		get
		{
			return this.bottom;
		}
	}

	/// <summary>
	/// Throws when the list is empty, so check HasCurrentStartAnchor first.
	/// </summary>
	public Vector3 CurrentStartAnchor
	{
		get
		{
			return this.cameraLocations[0];
		}
	}

	public bool HasCurrentStartAnchor
	{
		get
		{
			return this.cameraLocations != null && this.cameraLocations.Count != 0;
		}
	}

	public Module CurrentModule
	{
		get
		{
			if (this.currentModules.size == 0)
			{
				return null;
			}
			return this.currentModules[0].module;
		}
	}

	public ModuleGameElementSpawner.ModuleInfo CurrentModuleInfo
	{
		get
		{
			if (this.currentModules.size == 0)
			{
				return null;
			}
			return this.currentModules[0];
		}
	}

	public void SetSpawnPosition(Vector3 spawnPosition)
	{
		this.spawnedPosition = spawnPosition;
	}

	public Vector3 SpawnedPosition
	{
		get
		{
			return this.spawnedPosition;
		}
		set
		{
			this.spawnedPosition = value;
		}
	}

	public void SetYSpawnPosition(float yPos)
	{
		this.spawnedPosition.y = yPos;
	}

	public BetterList<GameElementTraits> SpawnedElements
	{
		get
		{
			return this.spawnedElements;
		}
	}

	/// <summary>
	/// Called with the running module counter. Returning null ends spawning for the frame, and the
	/// feeder is asked again next Update.
	/// </summary>
	public ModuleGameElementSpawner.ModuleFeederHandler ModuleFeeder;

	public class ModuleInfo
	{
		public Module module;

		public Vector3 position;
	}

	public class ModuleList
	{
		public ModuleList()
		{
			this.elements = new BetterList<SerializedGameElement>();
		}

		public Module module;

		public Vector3 position;

		public BetterList<SerializedGameElement> elements;

		public int moduleIndex;
	}

	/// <summary>
	/// Pooled GameObject with its own MeshFilter and MeshRenderer for one static module mesh.
	/// Initialize builds it inactive with the shared atlas material. Spawn moves it, assigns the
	/// mesh and caches world bounds for OutOfView, and Release only deactivates it so it can be
	/// reused.
	/// </summary>
	private class StaticGeometry
	{
		public GameObject gameObject;

		public Bounds boundingBox;

		public void Initialize(Material material)
		{
			this.gameObject = new GameObject();
			this.meshFilter = this.gameObject.AddComponent<MeshFilter>();
			MeshRenderer meshRenderer = this.gameObject.AddComponent<MeshRenderer>();
			meshRenderer.sharedMaterial = material;
			this.gameObject.isStatic = true;
			this.gameObject.SetActive(false);
			this.transform = this.gameObject.transform;
		}

		public void Spawn(Vector3 position, Mesh mesh)
		{
			// Mesh bounds are local, so shifting the center by position gives world bounds that
			// match the transform set below.
			this.boundingBox = mesh.bounds;
			this.boundingBox.center += position;
			this.transform.position = position;
			this.meshFilter.sharedMesh = mesh;
			this.gameObject.SetActive(true);
		}

		public void Release()
		{
			this.gameObject.SetActive(false);
		}

		public void Destroy()
		{
			UnityEngine.Object.Destroy(this.gameObject);
		}

		public bool OutOfView(ref Vector2 minMax)
		{
			return this.boundingBox.max.x < minMax.x;
		}

		private MeshFilter meshFilter;

		private Transform transform;
	}

	public delegate Module ModuleFeederHandler(int counter);
}
