/*
 * Keeps one instance of a prefab alive for this component: the instance is created on enable and
 * destroyed on disable, unless either disable flag is set. Outside play mode the instance is a
 * hidden, unsaved copy placed at this transform's world pose. In play mode it becomes a child
 * reset to local identity. Properties marked ShowInPrefab, on the instance or on nested
 * Instantiator2 instances, are saved to a JSON string by StoreParameters and written back by
 * ApplyParameters. Subclasses can supply the prefab through GetPrefab and react to each new
 * instance through PrefabInstanceCreated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
///  Create Prefab instances at runtime, override spawning behavior
/// </summary>
[ExecuteInEditMode]
public
class Instantiator2 : MonoBehaviour
{
	/// <summary>
	/// Cached published properties of the current instance; every rebuild clears it so that
	/// ApplyParameters reads it again.
	/// </summary>
	private List<ComponentPropertyInfo> storedComponentProperties;
	private GameObject			obj;

	/// <summary>
	/// Static switch shared by all components; while true, OnEnable and OnDisable neither create
	/// nor destroy instances.
	/// </summary>
	public static bool DisableInstantiation = false;
	
	[NonSerialized] public bool DisableAutomaticInstanceCreation = false; 
	[NonSerialized] public bool ApplyParametersAsDefault = true;
	
	[HideInInspector, SerializeField] private GameObject prefab;
	[HideInInspector, SerializeField] private string jsonString;

	public GameObject Prefab
	{
		get { return prefab; }
		set
		{
			prefab = value;
			RebuildPrefabInstance(ApplyParametersAsDefault);
		}
	}

	protected string JsonString
	{
		get { return jsonString; }
	}

	protected virtual GameObject GetPrefab()
	{
		return prefab;
	}

	protected virtual void PrefabInstanceCreated(GameObject instance)
	{
	}

	public void SetHideFlags(Transform p, HideFlags flags)
	{
		p.hideFlags = flags;
		p.gameObject.hideFlags = flags;
		foreach (Transform c in p)
		{
			SetHideFlags(c, flags);
		}
	}

	private void OnEnable()
	{
		if (DisableAutomaticInstanceCreation || DisableInstantiation)
		{
			return;
		}

		if (obj == null)
		{
			RebuildPrefabInstance(ApplyParametersAsDefault);
		}
	}

	private void OnDisable()
	{
		if (DisableAutomaticInstanceCreation || DisableInstantiation)
		{
			return;
		}
		DestroyPrefabInstance();
	}
	
	private void DestroyPrefabInstance()
	{
		if (obj == null) { return; }

		// Destroy cannot be used on objects outside play mode, so DestroyImmediate is used there.
		if (!Application.isPlaying) { DestroyImmediate(obj.gameObject); }
		else { Destroy(obj.gameObject); }
		obj = null;
	}
	
	protected void RebuildPrefabInstance(bool applyParameters)
	{
		DestroyPrefabInstance();
		storedComponentProperties = null;
		
		// The serialized field takes priority; GetPrefab is only asked when the field is null.
		GameObject usePrefab = (prefab != null) ? prefab : this.GetPrefab() ;
		if (usePrefab == null) { return; }
		
		obj = (GameObject)GameObject.Instantiate(usePrefab);
		// The cast to uint turns a negative id into a large positive number, for example -1234
		// prints as 4294966062.
		obj.name = "_temp_" + (uint)obj.GetInstanceID();
		NGUITools.SetLayer(obj, this.gameObject.layer);
		
		// The edit-mode copy has no parent, so it takes world scale, position and rotation
		// directly.
		if (!Application.isPlaying)
		{
			// create a temporary, non-saved instance
			obj.transform.localScale = transform.lossyScale;
			obj.transform.position = transform.position;
			obj.transform.rotation = transform.rotation;
			SetHideFlags(obj.transform, HideFlags.HideAndDontSave);
		}
		else
		{
			obj.transform.parent = transform;
			obj.transform.localScale = Vector3.one;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localRotation = Quaternion.identity;
			SetHideFlags(obj.transform , HideFlags.DontSave);
		}
		
		PrefabInstanceCreated(obj);
	}
	
	/// <summary>
	/// Lazily yields public and non-public, instance and static properties that carry ShowInPrefab,
	/// reading the flag from the first matching attribute. The walk then recurses into the
	/// instances of nested Instantiator2 components.
	/// </summary>
	public static IEnumerable<ComponentPropertyInfo> GetPublishedProperties(GameObject obj)
	{
		//get published parameters of all components
		
		foreach (MonoBehaviour comp in obj.GetComponentsInChildren<MonoBehaviour>())
		{
			System.Type type = comp.GetType();
			foreach (PropertyInfo info in type.GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				object[] attr = info.GetCustomAttributes(typeof(ShowInPrefab), true);
				if (attr.Length == 0) { continue; }
				
				ShowInPrefab showInPrefab = attr[0] as ShowInPrefab;	
				yield return new ComponentPropertyInfo()
				{
					propertyInfo = info,
					component = comp, 
					showInInspector = showInPrefab.ShowInInspector,
				};
			}
		}
		
		foreach (Instantiator2 s in obj.GetComponentsInChildren<Instantiator2>())
		{
			if (s.GetInstance() == null) { continue; }
			foreach (ComponentPropertyInfo p in GetPublishedProperties(s.GetInstance()))
			{
				yield return p;
			}
		}
	}
	
	/// <summary>
	/// Stores each published property under its name alone, so when two components share a property
	/// name, the one visited last wins.
	/// </summary>
	public void StoreParameters()
	{
		if (obj == null) { return; }
		
		Hashtable table = new Hashtable();
		foreach (ComponentPropertyInfo p in GetPublishedProperties(obj))
		{
			object value;
			if (!JsonSerializer.GetPropertyToTableEntry(p.component, p.propertyInfo, out value)){ continue; }
			
			table[p.propertyInfo.Name] = value;
		}
		jsonString = MiniJSON.jsonEncode(table, false, 0);
	}
	
	private void ApplyParameters()
	{
		ApplyParameters(false);
	}
	
	public void ApplyParameters(bool readPropertyInfos)
	{
		// The property list is cached and is read again after the instance was rebuilt, or when
		// true is passed.
		if (readPropertyInfos || storedComponentProperties == null) { storedComponentProperties = new List<ComponentPropertyInfo>(GetPublishedProperties(obj)); }
		// Returns without changes when the JSON does not decode to a table. Each matching entry is
		// passed to the setter as a string, and properties missing from the table are left
		// unchanged.
		Hashtable table = MiniJSON.jsonDecode(jsonString) as Hashtable;
		if (table == null) { return; }
		
		foreach (ComponentPropertyInfo p in storedComponentProperties)
		{
			if (!table.ContainsKey(p.propertyInfo.Name)) { continue; }
			JsonSerializer.SetPropertyFromTableEntry(p.component, p.propertyInfo, table[p.propertyInfo.Name].ToString());
		}
	}
	
	protected void ApplyParameters(string jsonString)
	{
		this.jsonString = jsonString;
		this.ApplyParameters();
	}
	
	Hashtable paramTable = new Hashtable();
	public string GetParameter(string key)
	{
		return paramTable[key] as string;
	}
	
	/// <summary>
	/// Get the runtime instance of this prefab
	/// </summary>
	/// <returns></returns>
	public GameObject GetInstance()
	{
		return obj;
	}
	
	/// <summary>
	/// Get the runtime instance of this prefab as a specified component type
	/// </summary>
	/// <returns></returns>
	public T GetInstanceAs<T>() where T : UnityEngine.Component 
	{
		// Builds an instance on demand, even when automatic creation is disabled; returns null
		// when no prefab is available.
		if (obj == null) { RebuildPrefabInstance(ApplyParametersAsDefault); }
		return obj != null ? obj.GetComponent<T>() : default(T);
	}
}
