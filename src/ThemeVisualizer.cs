/*
 * Supplies the assigned visual GameObject as the prefab for Instantiator2.
 */
using UnityEngine;

public class ThemeVisualizer : Instantiator2 {
	public GameObject visual;
	
	protected override GameObject GetPrefab ()
	{
		return visual;
	}
}
