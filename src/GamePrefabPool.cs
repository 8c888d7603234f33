/*
 * Preloads initialCount instances of a prefab on Awake and hands them out from a queue of inactive
 * ones, creating more when the queue is empty. Every instance ever created stays in instances so
 * Clear, run on destroy, can destroy them all.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Use this component to preload a number of prefabs and avoid performance spikes when generating new prefabs
/// </summary>
public class GamePrefabPool : MonoBehaviour 
{
	public int initialCount = 7;
	public GameObject prefab;

	

	private List<GameObject> instances;
	private Queue<GameObject> inactives;



	public void Initialize()
	{
		instances = new List<GameObject>();
		inactives = new Queue<GameObject>();

		for (int i = 0; i < initialCount; i++)
		{
			Release(Create());
		}

		prefab.SetActive(false);
	}

	public void Clear()
	{
		if (instances == null)
		{
			return;
		}

		foreach (GameObject o in instances)
		{
			GameObject.Destroy(o);
		}

		instances.Clear();
		inactives.Clear();
	}

	private void Awake()
	{
		Initialize();
	}

	private void OnDestroy()
	{
		Clear();
	}

	private GameObject Create()
	{
		GameObject go = (GameObject)GameObject.Instantiate(prefab);
		instances.Add(go);
		return go;
	}

	/// <summary>
	/// There is no duplicate check, so releasing the same object twice queues it twice.
	/// </summary>
	public void Release(GameObject gameObject)
	{
		gameObject.SetActive(false);
		inactives.Enqueue(gameObject);
	}

	/// <summary>
	/// An empty pool never makes this fail; the pool grows by one instance instead.
	/// </summary>
	public T Get<T>() where T : Component
	{
		GameObject o;

		if (inactives.Count == 0)
		{
			o = Create();
		}
		else
		{
			o = inactives.Dequeue();
		}

		o.SetActive(true);
		return o.GetComponent<T>();
	}

}
