/*
 * Draws an on-screen debug overlay with IMGUI and exposes its switches as static fields that other
 * code reads. OnGUI swaps in the debug skin and, on its first pass, gathers the scene's cameras
 * and resets the layer flags. It then draws a frame-rate readout, the PrintText lines and
 * TextToWrite, each with a one-pixel black shadow. Update counts frames and publishes the count
 * once per real-time second for that readout. Two toggles open a panel of camera, layer and
 * gameplay switches, and a Stats button that uses reflection to log which behaviours declare
 * Update, LateUpdate or FixedUpdate.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

public class DebugView : MonoBehaviour
{
    /// <summary>
    /// Frames counted since the last once-per-second sample; Update copies it into fpsText and
    /// restarts it.
    /// </summary>
    private int counter = 0;
    /// <summary>
    /// Real-time deadline, in seconds since startup, of the next frame-rate sample.
    /// </summary>
    private float timer = 0;
    private string fpsText;

    /// <summary>
    /// Filled once on the first OnGUI pass, so cameras created later get no toggle.
    /// </summary>
    private Camera[] cameras;
    /// <summary>
    /// Drawn at (210, 200) only while it is neither null nor empty.
    /// </summary>
    public static string TextToWrite;

    public GUISkin debugSkin;

    private Matrix4x4 guiMatrix;
    private bool showGUI = false;
    private bool hasSearched = false;
    private bool showStats = false;

    private GUISkin orgSkin;

    /// <summary>
    /// Labels for the layers toggles by index; the panel loop indexes both arrays with one counter,
    /// so they must keep the same length.
    /// </summary>
    static string[] layerNames = new string[] { "MiddleGround", "Background", "Clouds", "Main" };
    /// <summary>
    /// The first OnGUI pass overwrites these values and leaves index 2 off.
    /// </summary>
    public static bool[] layers = new bool[] { true, true, true, true};
    public static bool UpdatePlayer = true;
    public static bool FlyPlayer = false;
    public static bool UpdateAnimations = true;
    public static bool UpdateGame = true;
    public static bool EnableGameElements = true;
    /// <summary>
    /// When false, OnGUI returns before doing anything, including the skin swap and the first-pass
    /// setup.
    /// </summary>
    public static bool Enabled = true;

    /// <summary>
    /// Lines are drawn 20 pixels apart from y = 50. A null entry is skipped but keeps its slot, so
    /// entry 3 always sits at y = 110.
    /// </summary>
    public static string[] PrintText = new string[4];

    private Mesh[] oldMeshes;
    private List<Mesh> changedMeshes = new List<Mesh>();

    public static bool PickupCoins = true;

    void OnGUI()
    {
        if (!Enabled)
            return;

        orgSkin = GUI.skin;
        GUI.skin = debugSkin;

        // One-time setup done in the first OnGUI call; hasSearched is never cleared, so it runs
        // once per component.
        if (!hasSearched)
        {
            cameras = (Camera[])FindObjectsOfType(typeof(Camera));

            layers[0] = true;
            layers[1] = true;
            layers[2] = false;
            layers[3] = true;

            // Scales the layout panel to 80% about the top-left origin. It is applied only after
            // the fixed-position controls are drawn, so those stay unscaled.
            guiMatrix = Matrix4x4.TRS(
            new Vector3(0, 0, 0),
            Quaternion.identity,
            Vector3.one * 0.8f);

            DebugView.UpdatePlayer = true;
            hasSearched = true;
        }

        // Both toggles are 64 pixels square at the bottom edge; on a 1920×1080 screen, UI sits at
        // (1856, 1016) and Stats at (64, 1016).
        showGUI = GUI.Toggle(new Rect(Screen.width - 64, Screen.height - 64, 64, 64), showGUI, "UI");
        showStats = GUI.Toggle(new Rect(64, Screen.height - 64, 64, 64), showStats, "Stats");

        // Drawing black first and white one pixel down and right gives the label a drop shadow.
        GUI.color = Color.black;
        GUI.Label(new Rect(210, 10, 50, 50), fpsText);
        GUI.color = Color.white;
        GUI.Label(new Rect(211, 11, 50, 50), fpsText);

        for (int i = 0; i < PrintText.Length; i++)
        {
            if (PrintText[i] == null)
                continue;

            GUI.color = Color.black;
            GUI.Label(new Rect(210, 50 + i * 20, 1450, 800), PrintText[i]);
            GUI.color = Color.white;
            GUI.Label(new Rect(211, 51 + i * 20, 1450, 800), PrintText[i]);
        }

        if (!string.IsNullOrEmpty(TextToWrite))
        {
            GUI.color = Color.black;
            GUI.Label(new Rect(210, 200, 50, 50), TextToWrite);
            GUI.color = Color.white;
            GUI.Label(new Rect(211, 201, 50, 50), TextToWrite);
        }

        if (showGUI)
        {
            // From here on, controls use GUILayout, so they flow from the top-left and are scaled
            // by guiMatrix.
            GUI.matrix = guiMatrix;

            GUILayout.BeginHorizontal();
            for (int i = 0; i < cameras.Length; i++)
            {
                // Assigning the toggle result every pass lets the button enable or disable the
                // camera directly.
                cameras[i].enabled = GUILayout.Toggle(cameras[i].enabled, cameras[i].name);
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginVertical();
            for (int i = 0; i < layers.Length; i++)
            {
                layers[i] = GUILayout.Toggle(layers[i], layerNames[i]);
            }
            GUILayout.EndVertical();

            GUILayout.BeginHorizontal();
            DebugView.UpdatePlayer = GUILayout.Toggle(DebugView.UpdatePlayer, "Player");
            DebugView.FlyPlayer = GUILayout.Toggle(DebugView.FlyPlayer, "Fly");
            DebugView.UpdateAnimations = GUILayout.Toggle(DebugView.UpdateAnimations, "Animations");
            DebugView.UpdateGame = GUILayout.Toggle(DebugView.UpdateGame, "Game");
            DebugView.PickupCoins = GUILayout.Toggle(DebugView.PickupCoins, "Pickup Coins");
            DebugView.EnableGameElements = GUILayout.Toggle(DebugView.EnableGameElements, "Enable GE");
            GUILayout.EndHorizontal();
        }

        if (showStats)
        {
            // Pressing this logs every behaviour that declares an update method.
            if (GUILayout.Button("Mono"))
                ShowMonobehaviours();
        }
    }

    void Update()
    {
        // realtimeSinceStartup ignores time scale, so pausing does not skew the rate. If 58 frames
        // fall inside the window, fpsText becomes "58".
        if (Time.realtimeSinceStartup > timer)
        {
            fpsText = counter.ToString();
            counter = 0;

            timer = Time.realtimeSinceStartup + 1.0f;
        }

        // Incremented after the check, so the frame that takes a sample counts toward the next
        // window.
        counter++;
    }

    /// <summary>
    /// Lets counters of different generic types share one list and be drawn the same way.
    /// </summary>
    private interface ICounter
    {
        void Draw();
    }

    /// <summary>
    /// Counts every loaded object of type T, including assets and inactive objects, and keeps the
    /// lowest and highest count seen.
    /// </summary>
    private class Counter<T> : ICounter where T : UnityEngine.Object
    {
        private string text;

        private int counter;
        private int value = 0;
        /// <summary>
        /// These start at the opposite extremes, so the first sample sets both.
        /// </summary>
        private int min = int.MaxValue;
        private int max = int.MinValue;

        public Counter(string text)
        {
            this.text = text;
        }

        public void Draw()
        {
            counter++;

            // The costly scan runs only on every 31st Draw call. Until the first scan, value shows
            // 0 and min and max show int.MaxValue and int.MinValue.
            if (counter > 30)
            {
                value = Resources.FindObjectsOfTypeAll(typeof(T)).Length;

                min = Mathf.Min(value, min);
                max = Mathf.Max(value, max);

                counter = 0;
            }

            GUI.color = Color.black;
            GUILayout.Label(text + ": " + value + "  min : " + min + "   max : " + max);
            GUI.color = Color.white;
        }
    }

    List<ICounter> counters;

    /// <summary>
    /// Builds the counter list once; the order here is the order the lines are drawn.
    /// </summary>
    void Awake()
    {
        counters = new List<ICounter>();

        // With UnityEngine.Object as T, this line counts loaded objects of every type.
        counters.Add(new Counter<UnityEngine.Object>("All"));
        counters.Add(new Counter<UnityEngine.Texture>("Textures"));
        counters.Add(new Counter<UnityEngine.AudioClip>("AudioClips"));
        counters.Add(new Counter<UnityEngine.Mesh>("Meshes"));
        counters.Add(new Counter<UnityEngine.Material>("Materials"));
        counters.Add(new Counter<UnityEngine.GameObject>("GameObjects"));
        counters.Add(new Counter<UnityEngine.Component>("Components"));
        counters.Add(new Counter<UnityEngine.AnimationClip>("AnimationClips"));
    }

    /// <summary>
    /// Each button acts in the pass it is clicked, and every counter is then drawn below the
    /// buttons.
    /// </summary>
    void ShowGUI()
    {
        if (GUILayout.Button("Unload Unused Assets"))
        {
            // UnloadUnusedAssets runs asynchronously, so the counters reflect it only at a later
            // sample.
            Resources.UnloadUnusedAssets();
        }
        if (GUILayout.Button("Mono Garbage Collect"))
        {
            System.GC.Collect();
        }
        if (GUILayout.Button("List Loaded Textures"))
        {
            ListLoadedTextures();
        }
        if (GUILayout.Button("List Loaded Sounds"))
        {
            ListLoadedAudio();
        }
        if (GUILayout.Button("List Loaded GameObjects"))
        {
            ListLoadedGameObjects();
        }
        if (GUILayout.Button("List AnimationClips"))
        {
            ListAnimationClips();
        }

        foreach (ICounter c in counters)
        {
            c.Draw();
        }
    }

    /// <summary>
    /// Unnamed textures are skipped, but entries are numbered by array index, so the numbering can
    /// have gaps.
    /// </summary>
    void ListLoadedTextures()
    {
        UnityEngine.Object[] textures = Resources.FindObjectsOfTypeAll(typeof(Texture));
        string tmp = string.Empty;

        for (int i = 0; i < textures.Length; i++)
        {
            if (textures[i].name == string.Empty)
                continue;

            tmp = tmp + i.ToString() + ". " + textures[i].name + "\n";
            if (i == 500)
                tmp = string.Empty;
        }
    }

    void ListLoadedAudio()
    {
        UnityEngine.Object[] sounds = Resources.FindObjectsOfTypeAll(typeof(AudioClip));
        string tmp = string.Empty;

        for (int i = 0; i < sounds.Length; i++)
        {
            if (sounds[i].name == string.Empty)
                continue;

            tmp = tmp + i.ToString() + ". " + sounds[i].name + "\n";
        }
    }

    void ListLoadedGameObjects()
    {
        UnityEngine.Object[] gameObjects = Resources.FindObjectsOfTypeAll(typeof(GameObject));
        string tmp = string.Empty;

        for (int i = 0; i < gameObjects.Length; i++)
        {
            if (gameObjects[i].name == string.Empty)
                continue;

            tmp = tmp + i.ToString() + ". " + gameObjects[i].name + "\n";
        }
    }

    void ListAnimationClips()
    {
        UnityEngine.Object[] anims = Resources.FindObjectsOfTypeAll(typeof(AnimationClip));
        string tmp = string.Empty;

        for (int i = 0; i < anims.Length; i++)
        {
            if (anims[i].name == string.Empty)
                continue;

            tmp = tmp + i.ToString() + ". " + anims[i].name + "\n";
        }
    }

    MonoBehaviour[] allBehaviours;

    /// <summary>
    /// FindObjectsOfType returns behaviours on active objects only. The count and one section per
    /// method name go into a single log entry.
    /// </summary>
    void ShowMonobehaviours()
    {
        allBehaviours = FindObjectsOfType<MonoBehaviour>();

        StringBuilder sb = new StringBuilder();

        sb.Append("All behaviours: count = ");
        sb.Append(allBehaviours.Length);
        sb.Append("\n");
        sb.Append("\n");

        PrintMethodName(sb, allBehaviours, "Update");
        PrintMethodName(sb, allBehaviours, "LateUpdate");
        PrintMethodName(sb, allBehaviours, "FixedUpdate");

        Debug.Log(sb.ToString());
    }

    /// <summary>
    /// Lists each behaviour whose own class declares methodName at any visibility. Because of
    /// DeclaredOnly, a subclass that only inherits its parent's Update is left out.
    /// </summary>
    void PrintMethodName(StringBuilder sb, MonoBehaviour[] allBehaviours, string methodName)
    {
        sb.Append("-------- ");
        sb.Append(methodName);
        sb.Append(": -------- \n");

        for (int i = 0; i < allBehaviours.Length; i++)
        {
            MonoBehaviour behaviour = allBehaviours[i];
            Type type = behaviour.GetType();

            MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);

            bool hasMethod = false;

            for (int j = 0; j < methods.Length; j++)
            {
                // Only the name is compared, so an overload with parameters also counts.
                if (methods[j].Name == methodName)
                {
                    hasMethod = true;
                    break;
                }
            }

            if (hasMethod)
            {
                // A behaviour with several of these methods is logged under each one.
                sb.Append(allBehaviours[i].ToString());
                sb.Append("\n");
            }
        }

        sb.Append("\n");
    }
}
