/*
 * Holds tunable gameplay, level and sky values, one settings prefab per theme. GetSettings loads
 * the prefab matching ThemeManager's current theme and caches its component. When the theme
 * changes, it drops the cached one and unloads unused assets before loading the new theme's
 * prefab. SetTime forwards a day or night switch to the material database, if one is assigned.
 */
using UnityEngine;

public class GameSettings : MonoBehaviour
{
	// global gameplay values
	// player movement
	public float SkateSpeed = 4.0f;
	public float SkateSpeedCatchUpMultiplier = 1.2f;
	public float JumpVelocity = 8.5f;
	public float DoubleJumpVelocity = 8.0f;
	public float TripleJumpVelocity = 6.0f;
	public float MaxJumpVelocity = 25.0f;
	public float HoverJumpMinimumVelocity = -2.0f;
	public float Gravity = 32.0f;

	// supra skate
	public float GrindScorePerSecond = 10.0f;
	public float GrindBonusAbilityMultiplier = 5.0f;
	public float GrindBonusTimeWindow = 1.0f;
	public float SuperSkateMultiplierSpeed = 2.0f;
	public float GrindBonusPctPerSecond = 1.0f;
	public float SuperSkateUpwardsForce = 9.5f;
	public float SuperSkateGravity = -7.5f;
	public float SuperSkateMaximumForce = 3.0f;
	public float SuperSkateMaximumGravity = -3.0f;
	public float SuperSkateImpulse = 1.8f;
	public AnimationCurve SuperSkateLandCurve;
	
	// other special abilities and items
	public int PointsPerEnemy = 50;
	public float MissileSpeedMultiplier = 0.8f;
	public float coinPickupRadius = 0.32f;

	// levels
	public Material gradientMaterial;
	public float backgroundOffset;
	public AtlasModeType AtlasMode;
	public Level PlayingLevel;
	public Level BackgroundLevel;
	public Level MiddleGroundLevel;
	public Level SuperSkateLevel;
	public Level SuperSkateLandingLevel;
	public Level BoostLevel;
	public Level CloudLayerLevel;
	public Level[] TutorialLevels;

	// misc
	public float baseChanceForBoardInSuperBox = 0.4f;
	public float incrementChanceForBoardInSuperBox = 0.10f;

	// time passage
	public AnimationCurve timeScaleCurve;
	public GameObject backgroundEffects;
	public DayNightMaterialDatabase dayNightMaterials;
	public string gradientSkyboxDay = "NewYork/Skybox";
	public string gradientSkyboxNight = "NewYork/Skybox_night";

	// open graph
	public string SkylineOpenGraphID_development;
	public string SkylineOpenGraphID_production;
	/// <summary>
	/// Always returns the production ID; the development field is not read here.
	/// </summary>
	public string SkylineOpenGraphID { get { return SkylineOpenGraphID_production; } }

	// singleton support
	private static GameSettings gameSettings;
	private static ThemeTypes lastThemeSettingsRetrieved;

	public enum AtlasModeType
	{
		Time, Day, Night
	}

	public static GameSettings GetSettings()
	{
		// Reloads when nothing is cached or the current theme differs from the theme of the cached
		// settings.
		if (GameSettings.gameSettings == null || ThemeManager.Instance.CurrentTheme != lastThemeSettingsRetrieved)
		{
			if (GameSettings.gameSettings != null)
			{
				GameSettings.gameSettings = null;
				// The cached reference is cleared before UnloadUnusedAssets, so the old theme's
				// prefab is no longer held by this class.
				Resources.UnloadUnusedAssets();
			}

			// Returns the component on the loaded prefab asset itself; no instance is created.
			GameObject settingsPrefab = Resources.Load("Settings/GameSettings_" + ThemeManager.Instance.CurrentTheme.ToString(), typeof(GameObject)) as GameObject;
			GameSettings.gameSettings = settingsPrefab.GetComponent<GameSettings>();
			lastThemeSettingsRetrieved = ThemeManager.Instance.CurrentTheme;
		}
		return GameSettings.gameSettings;
	}

	public void SetTime(bool isDay)
	{
		if (dayNightMaterials == null)
			return;

		dayNightMaterials.SetTime(isDay);
	}
}
