using UnityEngine;
public static class PoolManagerUtils
{
    internal static void SetActive(GameObject obj, bool state)
    {
#if UNITY_3_5
		obj.SetActiveRecursively(state);
#else
		obj.SetActive(state);
#endif
	}
    
	/// <summary>
	/// Returns active state of the GameObject
	/// </summary>
	/// <param name="obj">The object.</param>
	/// <returns>Active state</returns>
	internal static bool activeInHierarchy(GameObject obj)
	{
#if UNITY_3_5
		return obj.active;
#else
		return obj.activeInHierarchy;
#endif
	}
}
