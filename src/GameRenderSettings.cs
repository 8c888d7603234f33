/*
 * Copies fog colour, density, mode and distances from the inspector into Unity's global
 * RenderSettings, with fog itself left disabled.
 */
using UnityEngine;

public class GameRenderSettings : MonoBehaviour
{
	public Color fogColor;
	public float fogDensity;
	public FogMode fogMode;
	public float fogStartDistance;
	public float fogEndDistance;

	public void ApplyToRenderSettings()
	{
		RenderSettings.fog = false;
		RenderSettings.fogColor = fogColor;
		RenderSettings.fogDensity = fogDensity;
		RenderSettings.fogMode = fogMode;
		RenderSettings.fogStartDistance = fogStartDistance;
		RenderSettings.fogEndDistance = fogEndDistance;
	}
}
