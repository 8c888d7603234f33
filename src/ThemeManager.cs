/*
 * On first access, loads the ThemeManager prefab from Resources and keeps its component, without
 * instantiating it, as the shared holder of CurrentTheme.
 */
using UnityEngine;

public class ThemeManager : MonoBehaviour {
    private static string ThemeManagerLocation = "Themes/ThemeManager";

	private static ThemeManager instance;
	public static ThemeManager Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = Resources.Load(ThemeManagerLocation,typeof(GameObject)) as GameObject;
				instance = go.GetComponent<ThemeManager>();
			}
			return instance;
		}
	}

	public ThemeTypes CurrentTheme;
}
