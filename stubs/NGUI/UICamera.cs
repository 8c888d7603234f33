// Stand-in for NGUI's UICamera: the UI cameras by layer and depth, input blocking, fade settings; it delivers no events itself.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public Vector2 pos;
	}

	static List<UICamera> mList = new List<UICamera>();
	static int mInputDisabled;

	public static MouseOrTouch currentTouch;
	public static float FadeAmount;
	public static Color? CustomFadeColor;
	public static int FadeHeightAdjust;
	public static bool FadeAlignTopWhenAdjusted;

	public int eventReceiverMask = -1;
	public bool useKeyboard = true;
	public bool useController = true;
	public bool isMainViewCamera = true;

	public static bool inputEnabled { get { return mInputDisabled == 0; } }

	public Camera cachedCamera { get { return GetComponent<Camera>(); } }

	public static void DisableInput()
	{
		++mInputDisabled;
	}

	public static void EnableInput()
	{
		if (mInputDisabled > 0)
		{
			--mInputDisabled;
		}
	}

	public static void SortCamerasByDepth()
	{
		mList.RemoveAll(c => c == null);
		mList.Sort((a, b) => Depth(b).CompareTo(Depth(a)));
	}

	static float Depth(UICamera c)
	{
		Camera cam = c.cachedCamera;
		return cam != null ? cam.depth : 0f;
	}

	public static UICamera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		for (int i = 0; i < mList.Count; ++i)
		{
			UICamera uiCam = mList[i];
			Camera cam = uiCam != null ? uiCam.cachedCamera : null;
			if (cam != null && (cam.cullingMask & mask) != 0)
			{
				return uiCam;
			}
		}
		return null;
	}

	public bool RaycastPastObject(Ray ray, GameObject obj, out RaycastHit hit)
	{
		Collider[] own = obj != null ? obj.GetComponents<Collider>() : new Collider[0];
		bool[] wasEnabled = new bool[own.Length];
		for (int i = 0; i < own.Length; ++i)
		{
			wasEnabled[i] = own[i].enabled;
			own[i].enabled = false;
		}
		try
		{
			Camera cam = cachedCamera;
			float dist = cam != null ? cam.farClipPlane : 1000f;
			return Physics.Linecast(ray.origin, ray.origin + ray.direction * dist, out hit, eventReceiverMask);
		}
		finally
		{
			for (int i = 0; i < own.Length; ++i)
			{
				own[i].enabled = wasEnabled[i];
			}
		}
	}

	protected virtual void Awake()
	{
		mList.Add(this);
		SortCamerasByDepth();
	}

	protected virtual void OnDestroy()
	{
		mList.Remove(this);
	}
}
