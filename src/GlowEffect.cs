/*
 * Adds a glow to the camera this component sits on. A disabled child camera redraws the scene with
 * a replacement shader into a 512×512 texture; that texture is blurred into a second one, which is
 * shown on a child quad in front of the camera. Awake builds the quad and the child camera, or
 * removes the component on low-performance devices. Each OnPreCull repeats the glow render and the
 * blur, and resizes the quad to fill the view.
 */
using UnityEngine;

[AddComponentMenu("Effects/GlowEffect")]
public class GlowEffect : MonoBehaviour {

	public Shader glowQuadShader;
	public Material glowMaterial;
	public Material blurMaterial;

	private Transform quadTransform;
	private Camera glowCamera;
	private GameObject glowQuad;
	private Camera cam;

	/// <summary>
	/// Both are static and created only while null, so every instance shares the first instance's
	/// textures.
	/// </summary>
	private static RenderTexture glowRenderTexture;
	private static RenderTexture blurRenderTexture;

	public int iterations = 1;
	
	private void CreateQuad()
	{
		GameObject quadObject = new GameObject();
		quadObject.name = "GlowQuad";
		quadTransform = quadObject.transform;

		quadTransform.parent = transform;
		// One unit in front of the camera; the glow camera's near plane of 1.02 keeps the quad
		// itself out of the glow render.
		quadTransform.localPosition = new Vector3(0.0f, 0.0f, 1.0f);
		quadTransform.localRotation = Quaternion.identity;
		quadTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

		MeshRenderer renderer = quadObject.AddComponent<MeshRenderer>();
		MeshFilter filter = quadObject.AddComponent<MeshFilter>();

		// A square spanning -1 to 1 in local x and y; OnPreCull scales it so its corners reach the
		// view edges.
		Vector3[] vertices = new Vector3[4];
		vertices[0] = new Vector3(-1,-1,0);
		vertices[1] = new Vector3(-1,1,0);
		vertices[2] = new Vector3(1,1,0);
		vertices[3] = new Vector3(1,-1,0);

		Vector2[] uv = new Vector2[4];
		uv[0] = new Vector2(0, 0);
		uv[1] = new Vector2(0, 1);
		uv[2] = new Vector2(1, 1);
		uv[3] = new Vector2(1, 0);

		// Triangles 0-1-2 and 0-2-3 are wound clockwise as seen from the camera, so they face it.
		int[] triangles = new int[] {0, 1, 2, 0, 2, 3 };

		Mesh mesh = new Mesh();
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.triangles = triangles;

		filter.mesh = mesh;

		renderer.material = glowMaterial;
		glowQuad = quadObject;
	}
		
	private void CreateGlowCamera()
	{
		cam = camera;

		GameObject glowCameraObject = new GameObject("GlowCamera");
		glowCameraObject.transform.parent = transform;
		glowCameraObject.transform.localPosition = Vector3.zero;
		glowCameraObject.transform.localRotation = Quaternion.identity;
		glowCamera = glowCameraObject.AddComponent<Camera>();
		glowCamera.clearFlags = CameraClearFlags.Color;
		glowCamera.backgroundColor = Color.black;
		glowCamera.targetTexture = glowRenderTexture;
		glowCamera.nearClipPlane = 1.02f;
		// Disabled so it renders only when OnPreCull calls RenderWithShader.
		glowCamera.enabled = false;

		if (glowRenderTexture == null)
			glowRenderTexture = new RenderTexture(512, 512, 16, RenderTextureFormat.ARGB32);

		if (blurRenderTexture == null)
			blurRenderTexture = new RenderTexture(512, 512, 0, RenderTextureFormat.ARGB32);
	
		glowCamera.targetTexture = glowRenderTexture;

		// The quad shows the blurred result, while the blur reads the raw glow render.
		glowMaterial.SetTexture("_MainTex", blurRenderTexture);
		blurMaterial.SetTexture("_SourceTexture", glowRenderTexture);
	}

	void Awake()
	{
		// Removing the component before setup leaves no quad, child camera or textures behind.
		if (SystemInfoHelper.IsLowPerformanceDevice() == true)
		{
			Destroy(this);
			return;
		}

		if (quadTransform == null)
			CreateQuad();

		CreateGlowCamera();
	}	
	
	/// <summary>
	/// Runs before the main camera culls, so the quad shows this frame's glow.
	/// </summary>
	private void OnPreCull()
	{
		float aspect = (float)Screen.width / (float)Screen.height;
		
		glowCamera.fieldOfView = cam.fieldOfView;
		glowCamera.aspect = aspect;
		glowCamera.farClipPlane = cam.farClipPlane;
		glowCamera.targetTexture = glowRenderTexture;
		glowCamera.RenderWithShader(glowQuadShader, "RenderType");

		// h is half the view height at distance 1, where the quad sits. At 60° and 16:9, h = tan
		// 30° ≈ 0.577 and the x scale is about 1.026, so the quad's corners meet the frustum
		// edges.
		float h = Mathf.Tan((cam.fieldOfView / 2.0f) * Mathf.Deg2Rad);

		quadTransform.localScale = new Vector3(h * aspect, h, 0);

		RenderTexture.active = blurRenderTexture;
		
		GL.Clear(false, true, Color.black);
		Graphics.Blit(glowCamera.targetTexture, blurRenderTexture, blurMaterial);

		RenderTexture.active = null;
	}
	
	private void LateUpdate()
	{
		// The quad follows the main camera's enabled state, so turning that camera off also hides
		// its glow.
		if (glowQuad != null)
			glowQuad.SetActive(cam.enabled);
	}
}
