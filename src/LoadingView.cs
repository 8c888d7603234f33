/*
 * Drives the startup loading screen. Awake sizes the camera, background and tip bubble to the
 * screen's aspect, then a manually stepped fiber loads the splash image, instantiates the Game
 * prefab and forwards the game's load progress to a pie-shaped bar. The object survives scene
 * loads until the fiber ends. At that point it drops the splash texture, asks Unity to release
 * unused assets and destroys itself. Progress maps 0–1 onto the pie's 0–360 degree angle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Fibers;

/// <summary>
/// 加载页的代码
/// </summary>
public class LoadingView : View
{
	public UIPieSprite progressBar;	
	public TextureQuad backgroundImage;
	public Camera camera;

	public UILabel tipPreBuck;
	public UISprite tipFrame;
	public Transform tips;

	public UILabel loadingLabel;

	/// <summary>
	/// World-space layout size at a 3:2 landscape aspect; AdjustSizeForScreenAspect stretches one
	/// side of it to match the real screen.
	/// </summary>
	static Vector2 REFERENCE_SIZE = new Vector2(4.8f, 3.2f);

	/// <summary>
	/// Set to the current Unix time when the loading screen wakes, and readable by other code
	/// through this static.
	/// </summary>
	public static int START_TIME = 0;

    public AtlasUIMaterialCollection atlasUIMaterialCollection;
	

	private Fiber fiber;
	Texture2D imageTexture;	

	void Awake()
	{
        // UI atlas textures are loaded first, using the low-memory choice. Every child sprite is
        // then forced to update so it picks up those textures.
        atlasUIMaterialCollection.LoadUIAtlasTexture(SystemInfoHelper.IsLowMemoryDevice());
        UISprite[] uisprites = GetComponentsInChildren<UISprite>();
        foreach (UISprite sprite in uisprites)
        {
            sprite.ForceUpdate();
        }

		START_TIME = UnixTime.getNowTimeInt();
		// With the Manual bucket the fiber advances only when Update calls Step, once per frame.
		fiber = new Fiber(Loading(), FiberBucket.Manual);

		DontDestroyOnLoad(gameObject);

		Vector2 fixedSize = AdjustSizeForScreenAspect(REFERENCE_SIZE);
		// An orthographic size is half the visible height, so the camera shows exactly fixedSize.y
		// world units vertically.
		float camSize = fixedSize.y * 0.5f;

		SetSizeAndDoLayout(fixedSize);
		camera.orthographicSize = camSize;

        if (IsSplashScreenLandscape()) {
		    backgroundImage.transform.localScale = new Vector3(fixedSize.x, fixedSize.y, 1f);
        } else {
		    backgroundImage.transform.localScale = new Vector3(fixedSize.y, fixedSize.x, 1f);
            backgroundImage.transform.localRotation = Quaternion.Euler(0f, 0f, 90);
        }
		
		// Integer Random.Range excludes its upper bound, so tip 1, 2 or 3 is chosen.
		int tipNumber = Random.Range(1,4);
		tipPreBuck.text = Language.Get("TIP_"+tipNumber);
		
		
		Vector2 size = tipPreBuck.font.CalculatePrintedSize(tipPreBuck.text, tipPreBuck.supportEncoding);
		size.x *= tipPreBuck.transform.lossyScale.x;
		
		Vector2 frameSize = NGUIMath.CalculateAbsoluteWidgetBounds(tipFrame.transform).extents*2;
		
		
		// Sets the frame's x scale so its width becomes 1.5 times the printed text width: the old
		// scale times the ratio of wanted width to current width.
		float adjScale = (tipFrame.transform.localScale.x*(size.x*1.5f) / frameSize.x);
		tipFrame.transform.localScale = new Vector3(adjScale,
		                                            tipFrame.transform.localScale.y,
		                                            tipFrame.transform.localScale.z);
		
		// If the frame would need more than three times its scale, the tips are shrunk by
		// 3/adjScale and then hidden altogether.
		if(adjScale > 3) 
		{
			float perX = 3.0f / adjScale;
			tips.localScale = new Vector3(perX,perX,1.0f);
			tips.gameObject.SetActive(false);
		}

		loadingLabel.text = ThemeLocalizations.LoadingText(ThemeManager.Instance.CurrentTheme);
	}

	public static Vector2 AdjustSizeForScreenAspect(Vector2 size)
	{
		// With the 4.8 × 3.2 reference, a 1920 × 1080 screen has shape 0.5625, below 0.667, so x
		// becomes 3.2 / 0.5625 ≈ 5.69. A 1024 × 768 screen has shape 0.75, so y becomes 4.8 × 0.75
		// = 3.6. One side always stays fixed.
		if (size.x > 0f) // size x < 0 indicate "no change"
		{
			float screenShape = (float)Screen.height / (float)Screen.width;
			float sizeShape = size.y / size.x;

			if (screenShape > sizeShape)
			{
				size.y = size.x * screenShape;
			}
			else if (screenShape < sizeShape)
			{
				size.x = size.y / screenShape;
			}
		}
		return size;
	}

	void Update()
	{
		fiber.Step();
	}

	public float Progress
	{
		// For example, Progress 0.25 sets a pie angle of 90 degrees.
		get { return this.progressBar.DeltaAngle / 360f; }
		set { this.progressBar.DeltaAngle = value * 360; }
	}

    /// <summary>
    /// IF true then the splash image is laid out in landscape, ELSE it is rotated for portrait mode
    /// </summary>
    public bool IsSplashScreenLandscape() {
        return true;
    }

    private string GetSplashFileName() {
        return "splash.png";
    }

	public void Load()
    {
        string splashFileName = GetSplashFileName();
        if (splashFileName != null)
        {
            // The splash is read from inside the application package through a jar: URL, a path
            // form used on Android, and the loop blocks until the request is done.
            string filepath = "jar:file://" + Application.dataPath + "!/assets/bin/Data/" + splashFileName;
            WWW www = new WWW(filepath);
            while (!www.isDone) { }

            imageTexture = new Texture2D(1, 1, TextureFormat.RGB24, false);
            www.LoadImageIntoTexture(imageTexture);

            this.backgroundImage.SetTexture(imageTexture);

            // Both corners use the background's y position as depth, giving the visible world area
            // at that distance.
            Vector3 topRightWorldPos = this.camera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, this.backgroundImage.transform.position.y));
            Vector3 bottomLeftWorldPos = this.camera.ScreenToWorldPoint(new Vector3(0, 0, this.backgroundImage.transform.position.y));
            Vector2 screenSize = (Vector2)(topRightWorldPos - bottomLeftWorldPos);
            Vector2 originalSize = (Vector2)(this.backgroundImage.renderer.bounds.extents * 2);

            Vector2 originalScale = (Vector2)this.backgroundImage.transform.localScale;

            Vector2 newScale = new Vector2(screenSize.x * originalScale.x / originalSize.x, screenSize.y * originalScale.y / originalSize.y);

            // adjustHeight is the width the quad would need at its current height to keep the
            // texture's aspect. If that reaches the screen width, x follows the texture aspect
            // while y fills the screen height. Otherwise x fills the screen width and y follows
            // the texture aspect.
            float adjustHeight = originalSize.y * imageTexture.width / imageTexture.height;

            if (adjustHeight >= screenSize.x)
            {
                float heightScale = adjustHeight * originalScale.x / originalSize.x;
                this.backgroundImage.transform.localScale = new Vector3(heightScale, newScale.y, 1f);
            }
            else
            {
                float adjustWidth = originalSize.x * imageTexture.height / imageTexture.width;
                float widthScale = adjustWidth * originalScale.y / originalSize.y;
                this.backgroundImage.transform.localScale = new Vector3(newScale.x, widthScale, 1f);
            }
        }
	}

	public void Unload()
	{
		// The texture is detached and the field cleared before UnloadUnusedAssets, so the splash
		// texture is no longer referenced from here.
		this.backgroundImage.SetTexture(null);
		Destroy(this.backgroundImage);
		this.imageTexture = null;
		Resources.UnloadUnusedAssets();
	}
	
	IEnumerator Loading()
	{
		Load();
		
		// The camera clears to a solid colour for one frame, then stops clearing so later frames
		// draw over that result.
		camera.clearFlags = CameraClearFlags.SolidColor;
		Progress = 0;
		
		yield return null;
		
		camera.clearFlags = CameraClearFlags.Nothing;
		
		yield return null;
		
		yield return null;
		
		yield return null;
		
		// Each yield ends a frame, so the bar is drawn at 0 and 0.15 before the blocking prefab
		// load starts.
		Progress = 0.15f;
		
		yield return null;

		yield return null;
		
		using (new BasicProfilerTimer("Total loading time"))
		{
			GameObject gamePrefab;
			
			using (new BasicProfilerTimer("Resources.Load<GameObject>('Game/Game')"))
				gamePrefab = Resources.Load<GameObject>("Game/Game");

			Game game;
			using (new BasicProfilerTimer("(GameObject)Instantiate(gamePrefab)"))
			{
				GameObject gameInstance = (GameObject) Instantiate(gamePrefab);
				game = gameInstance.GetComponent<Game>();
			}
			
			Progress = 0.3f;
			yield return null;
			
			// start actual loading
			yield return game.Load(delegate(float progress) {
				// The game's own 0–1 progress fills the last 70% of the bar: a reported 0.5 shows
				// 0.3 + 0.35 = 0.65.
				Progress = 0.3f + 0.7f * progress;
			});

			yield return null;
		}
		
		// Reached only after game.Load has finished; the loading screen then removes itself.
		Unload();
		Destroy(gameObject);
	}
}
