/*
 * Draws an immediate-mode developer panel over the game, with toggles for an FPS display,
 * Everyplay and a 30 FPS lock, plus buttons that throw test exceptions. While the component is
 * enabled, NGUI input is turned off so clicks don't reach the menus underneath. Done sets Finished
 * and ends the modal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DeveloperMenuView : View, IGameView
{
	List<List<string>> modulesByRank = new List<List<string>>();
	Vector2 scrollPosition = new Vector2(0, 0);
	Texture2D background;
	bool resetInProgress;
	List<string> allRanks = new List<string>();
	public GameSettings settings;
	public static bool ShowDeveloperHUD = false;
	
	void Start()
	{
		// A white 2x2 texture is tinted by GUI.color in OnGUI to produce a translucent black
		// backdrop.
		background = new Texture2D(2, 2, TextureFormat.ARGB32, false);
		background.SetPixel(0, 0, Color.white);
		background.Apply();
	}
	
	bool finished;

	public void Show()
	{
		finished = false;
	}

	public override void OnEnable()
	{
		UICamera.DisableInput();
	}

	public static void StaticInitialize()
	{
	}

	public void Initialize(GameMenu gameMenu)
	{
		finished = false;
	}

	public bool Finished { get { return finished; } }

	public static bool EnableEveryplay = false;
	public static bool _30FPSLock = false;

	void OnDisable()
	{
		UICamera.EnableInput();
	}

	public GUISkin debugSkin;

	void OnGUI()
	{
		
		GUISkin oldSkin = GUI.skin;
		GUI.skin = debugSkin;
		Color oldColor = GUI.color; 
		GUI.color = new Color(0, 0, 0, 0.8f);
		GUI.DrawTexture(new Rect(10, 10, Screen.width - 20, Screen.height - 20), background, ScaleMode.StretchToFill, false);
		GUI.color = oldColor;
		
		GUILayout.BeginArea(new Rect(20, 20, Screen.width - 40, Screen.height - 40));
		
		scrollPosition =  GUILayout.BeginScrollView(scrollPosition);
		GUILayout.BeginVertical();
		
		ShowDeveloperHUD = GUILayout.Toggle(ShowDeveloperHUD, "Show FPS");
		EnableEveryplay = GUILayout.Toggle(EnableEveryplay, "Enable Everyplay");
		bool _30FPS = GUILayout.Toggle(_30FPSLock, "30 FPS Lock");
		if(_30FPS != _30FPSLock)
		{
			_30FPSLock = _30FPS;
			// A vSyncCount of 2 presents every second refresh, for example 30 frames per second on
			// a 60 Hz display, and targetFrameRate is set to match.
			QualitySettings.vSyncCount = _30FPSLock ? 2 : 1;
			Application.targetFrameRate = _30FPSLock ? 30 : 60;
		}

		GUILayout.BeginHorizontal();
		// Deliberately triggers a null dereference, and the next button throws a plain exception.
		if(GUILayout.Button("C# NullReference"))
		{
			GameDirector nullObject = null;
			var user = nullObject.CloudClient.GetUserForCloudId(string.Empty);
		}
		if(GUILayout.Button("C# Exception"))
		{
			throw new Exception("TESTING");
		}
		GUILayout.EndHorizontal();
		
		GUILayout.Space(10);
		GUILayout.FlexibleSpace();
		
		if (GUILayout.Button("Done"))
		{
			finished = true;
			EndModal(0);
		}
		
		GUILayout.EndVertical();
		GUILayout.EndScrollView();
		GUILayout.EndArea();
	}
	
	/// <summary>
	/// Draws a button labeled with the current enum name; each click advances to the next name and
	/// wraps, so with three names index 2 goes to 0. A value matching no name starts from index 0.
	/// </summary>
	T ToggleEnum<T>(string text, T selected)
	{
		int i = 0;
		string[] choices = Enum.GetNames(typeof(T));
		for(int j=0;j<choices.Length;j++)
		{
			if(selected.ToString() == choices[j])
			{
				i = j;
				break;
			}
		}
		
		if(GUILayout.Button(choices[i]))
		{
			i++;
			i %= choices.Length;
		}
		
		return (T)Enum.Parse(typeof(T), choices[i]);
	}
	
	void Slider(string text, ref float variable, float min, float max)
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label(string.Format("{0} {1}",text, variable.ToString("0.0")));
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		variable = GUILayout.HorizontalSlider(variable, min, max);
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// The first +/- pair steps by largeIncrement and the second by smallIncrement. The result is
	/// clamped at zero, so 0.5 minus 1.0 returns 0.
	/// </summary>
	float FloatButtons(string text, float variable, float smallIncrement = 0.1f, float largeIncrement=1.0f)
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label(string.Format("{0}: {1}",text, variable.ToString("0.0")),GUILayout.Width(250));
		if(GUILayout.Button("-")) variable-=largeIncrement;
		if(GUILayout.Button("+")) variable+=largeIncrement;
		if(GUILayout.Button("-")) variable-=smallIncrement;
		if(GUILayout.Button("+")) variable+=smallIncrement;
		variable = Mathf.Max(0,variable);
		GUILayout.EndHorizontal();
		return variable;
	}
}
