/*
 * Activates only the pivot whose array index equals the theme's enum value, on enable and also in
 * the editor; null slots are skipped.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ThemeSwitch : MonoBehaviour {
	public GameObject[] pivots;
	public void Switch(ThemeTypes currentTheme)
	{
		int index = (int)currentTheme;
		if (pivots == null)
			return;
		
		for (int i = 0 ; i < pivots.Length; i++)
		{
			if (pivots[i] != null)
				pivots[i].SetActive(i == index);
		}
	}
	
	void OnEnable () {
		Switch(ThemeManager.Instance.CurrentTheme);
	}
}
