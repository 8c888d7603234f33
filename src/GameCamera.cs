/*
 * Moves and shakes the game camera. Awake records a home pose, and Reset snaps the camera back to
 * it. AnimateCamera and AnimateToNormal run pose tweens on one fiber, which Update steps each
 * frame. StartShake jitters a separate pivot transform. The class also keeps a table of zone
 * heights and offers a helper that measures the world-space width the camera sees at a given
 * depth.
 */
using UnityEngine;
using Fibers;
using System.Collections;
using System.Collections.Generic;

public class GameCamera : MonoBehaviour
{
	public Camera camera;
	public Camera SuperSkateView;
	public Camera GameOverView;
	public Camera BoostModuleView;
	public Camera SuperSkatePlayingView;
	public Camera TabletPlayView;
	public Transform shakePivot;
	public DebugView debugView;
	
	private Vector3 originalCameraPosition;
	private Quaternion originalCameraRotation;
	private float originalCameraFieldOfView;

    private float shakeTimer;
    private float shakeStrength;

    private Fiber animateFiber;

    private Game game;

    private Dictionary<int, float> zoneHeights;

    private AnimationCurve ease;
	
	/// <summary>
	/// On tablets the home pose comes from TabletPlayView, otherwise from the main camera.
	/// AnimateToOriginal and Reset always apply that pose to the main camera.
	/// </summary>
	private void Awake ()
	{
		if (SystemInfoHelper.IsTablet()) {
			originalCameraPosition = TabletPlayView.transform.localPosition;
			originalCameraRotation = TabletPlayView.transform.localRotation;
			originalCameraFieldOfView = TabletPlayView.fieldOfView;
		}
		else {
			originalCameraPosition = camera.transform.localPosition;
			originalCameraRotation = camera.transform.localRotation;
			originalCameraFieldOfView = camera.fieldOfView;
		}

        ease = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        // The fiber exists before Reset runs, so Reset terminates it and writes the home pose back
        // right away.
        animateFiber = new Fiber(FiberBucket.Manual);
        
        Reset();
    }

    /// <summary>
    /// Returns the world x where the left (x) and right (y) viewport edges, taken at mid-height,
    /// cross the plane z = zPos. If a ray misses, that side falls back to camera x ∓ 4; a camera at
    /// x = 10 gives (6, 14).
    /// </summary>
    public static Vector2 GetLeftAndRightPositions(Camera camera, float zPos)
    {
        Plane zPlane = new Plane(new Vector3(0f, 0f, zPos), new Vector3(0f, 1f, zPos), new Vector3(1f, 0f, zPos));
        Ray leftToRightRay = camera.ViewportPointToRay(new Vector3(0f, 0.5f, 1f));
        Ray rightToLeftRay = camera.ViewportPointToRay(new Vector3(1f, 0.5f, 1f));

        Vector2 result = new Vector2(camera.transform.position.x - 4f, camera.transform.position.x + 4f);

        float entry;
        if (zPlane.Raycast(leftToRightRay, out entry))
        {
            result.x = leftToRightRay.GetPoint(entry).x;
        }

        if (zPlane.Raycast(rightToLeftRay, out entry))
        {
            result.y = rightToLeftRay.GetPoint(entry).x;
        }

        return result;
    }

    public float Aspect { get; private set; }

    public void Reset()
    {
        // The aspect is recomputed on each reset, for example 1920 / 1080 ≈ 1.78.
        Aspect = (float)Screen.width / (float)Screen.height;

        if (animateFiber != null)
        {
            // Stops any pose tween, then snaps the camera to the recorded home pose so no partial
            // animation is left behind.
            animateFiber.Terminate();

			camera.transform.localPosition = originalCameraPosition;
			camera.transform.localRotation = originalCameraRotation;
			camera.fieldOfView = originalCameraFieldOfView;
        }

        if (zoneHeights == null)
        {
            zoneHeights = new Dictionary<int, float>(IntComparer.Instance);
        }
        else
        {
            zoneHeights.Clear();
        }
    }

    /// <summary>
    /// Update skips the shake until a game has been assigned here.
    /// </summary>
    public void Initialize(Game game)
    {
        this.game = game;

        camera.GetComponent<CameraGradient>().Initialize();
    }

    public void SetEnabled(bool enabled)
    {
        this.camera.enabled = enabled;
        this.camera.gameObject.SetActive(enabled);
		// The debug view follows the developer HUD flag, not the enabled argument.
		this.debugView.enabled = DeveloperMenuView.ShowDeveloperHUD;
    }

    public void AddZone(int id, float height)
    {
        // The first height registered for an id is kept, and later adds for that id are ignored.
        if (zoneHeights.ContainsKey(id))
        {
            return;
        }

        zoneHeights.Add(id, height);
    }

    public void RemoveZone(int id)
    {
        if (!zoneHeights.ContainsKey(id))
        {
            return;
        }

        zoneHeights.Remove(id);
    }

    /// <summary>
    /// Returns false and 0 when no zones exist. Otherwise it returns the value of whichever entry
    /// the dictionary enumerates last.
    /// </summary>
    public bool GetZoneHeight(out float height)
    {
        height = 0f;

        if (zoneHeights.Count == 0)
        {
            return false;
        }

        foreach (var zone in zoneHeights)
        {
            height = zone.Value;
        }

        return true;
    }

    /// <summary>
    /// The hash is the integer itself. The private constructor limits use to the shared Instance.
    /// </summary>
    private class IntComparer : IEqualityComparer<int>
    {
        private IntComparer() { }

        public static readonly IntComparer Instance = new IntComparer();

        public bool Equals(int x, int y)
        {
            return x == y;
        }

        public int GetHashCode(int obj)
        {
            return obj;
        }
    }

    public IEnumerator AnimateToCamera(Camera destCamera, AnimationCurve curve, float duration, float? customGlobalYPosition, Transform customYTransform = null)
    {
        Vector3 destLocalPosition = destCamera.transform.localPosition;

        if (customGlobalYPosition != null)
        {
            // Only the y of the converted point is used: a world height is expressed in this
            // object's local space.
            destLocalPosition.y = transform.InverseTransformPoint(new Vector3(0f, (float)customGlobalYPosition, 0f)).y; ;
        }

        if (customYTransform == null)
        {
            yield return FiberAnimations.AnimateCameraLocal(
                this.camera,
                this.camera.transform.localPosition, destLocalPosition,
                this.camera.transform.localRotation, destCamera.transform.localRotation,
                this.camera.fieldOfView, destCamera.fieldOfView, duration, curve, ease, ease);
        }
        else
        {
            // This branch builds its target only from destCamera and the tracked transform.
            // Position, rotation and field of view run together as one compound step.
            Vector3 sourcePos = this.camera.transform.localPosition;
            Vector3 destPos = destCamera.transform.localPosition;

            yield return FiberHelper.Compound(
                FiberAnimations.FollowPositionLocal(
                    this.camera.transform,
                    (float p) => { return sourcePos; },
                    (float p) => {
                        // The target y is recomputed on every step from the tracked transform, so
                        // the camera follows it if it moves. The target x and z stay fixed to
                        // destCamera's.
                        Vector3 yPos = transform.InverseTransformPoint(customYTransform.transform.position);
                        float newYPos = destCamera.transform.localPosition.y + yPos.y;
                        return new Vector3(destPos.x, newYPos, destPos.z);
                    }, curve, duration),
                FiberAnimations.RotateTransform(this.camera.transform,
                    this.camera.transform.localRotation, destCamera.transform.localRotation, curve, duration),
                FiberAnimations.FieldOfView(this.camera, this.camera.fieldOfView, destCamera.fieldOfView, duration, curve)
            );
        }
    }

    public IEnumerator AnimateToOriginal(AnimationCurve curve, float duration)
    {
        yield return FiberAnimations.AnimateCameraLocal(
            this.camera, 
            this.camera.transform.localPosition, this.originalCameraPosition, 
            this.camera.transform.localRotation, this.originalCameraRotation, 
            this.camera.fieldOfView, this.originalCameraFieldOfView, duration, curve, ease, ease);
    }

    public void StartShake(float duration, float shakeStrength)
    {
        // The shake keeps full amplitude while more than one second remains, then fades linearly.
        // With strength 0.5 and 0.4 s left, each axis offset reaches at most 0.2.
        shakeTimer = duration;
        this.shakeStrength = shakeStrength;
    }

    public void StopShake()
    {
        // Setting the timer to exactly 0 lets one more unpaused Update write a zero offset, which
        // recenters the pivot before the timer goes negative.
        shakeTimer = 0f;
    }

    private void Update()
    {
        if (animateFiber != null)
        {
            // The fiber belongs to the manual bucket, so it only advances here. This happens even
            // while the game is paused.
            animateFiber.Step();
        }

        if (shakeTimer < 0f)
        {
            return;
        }

        if (game == null)
        {
            return;
        }

        // A pause freezes the shake offset and its timer but not the camera tween.
        if (game.Paused)
        {
            return;
        }

        shakePivot.localPosition = new Vector3(-1f + Random.value * 2f, -1f + Random.value * 2f, -1f + Random.value * 2f) * Mathf.Clamp01(shakeTimer) * shakeStrength;
        shakeTimer -= Time.deltaTime;
    }

    public void AnimateCamera(Camera destCamera, float duration, Transform customYTransform = null)
    {
        // The shared ease-in-out curve drives the move. No global y override is passed.
        animateFiber.Start(AnimateToCamera(destCamera, ease, duration, null, customYTransform));
    }

    public void AnimateToNormal(float duration)
    {
        animateFiber.Start(AnimateToOriginal(ease, duration));
    }
}
