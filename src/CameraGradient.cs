/*
 * Keeps a gradient-material quad in front of the camera as a sky backdrop, along with an optional
 * moon. Each LateUpdate resizes the quad to fill the view, turns it level and sets its height from
 * the camera's height. Both objects follow the camera's enabled state.
 */
using UnityEngine;

public class CameraGradient : MonoBehaviour
{
	private const float size = 1200;
    private GameSettings settings;
    private GameObject skyQuad;
    private Camera cam;
    private Transform skyQuadTransform;

    public GameObject moonPrefab;
    private Transform moon;

    private Vector3 upVector = new Vector3(0, 1, 0);

    public float horizonOffset = 161;
    
    public float horizonDistance = 121;
    
    public void Initialize()
    {
	    // Returning early when the quad exists lets other code call Initialize before Awake
	    // without building a second quad.
	    if (skyQuad != null)
		    return;
	    
	    cam = gameObject.GetComponent<Camera>();
	    settings = GameSettings.GetSettings();
	    
	    skyQuad = GameObject.CreatePrimitive(PrimitiveType.Quad);
	    Destroy(skyQuad.collider);
	    skyQuadTransform = skyQuad.transform;
	    skyQuadTransform.parent = transform;
	    skyQuadTransform.localPosition = new Vector3(0, 0, 500);
	    skyQuadTransform.localRotation = Quaternion.identity;

	    skyQuad.renderer.sharedMaterial = settings.gradientMaterial;

        if (moonPrefab != null)
        {
            GameObject go = (GameObject)Instantiate(moonPrefab);
            moon = go.transform;
        }
    }

    void Awake()
    {
        Initialize();
    }
	
	void OnDisable()
	{
        if (moon != null)
            moon.gameObject.SetActive(false);
	}
    
    void LateUpdate()
    {
        skyQuad.SetActive(cam.enabled);
        if (moon != null)
            moon.gameObject.SetActive(cam.enabled);

	    if (skyQuad.activeSelf)
	    {
		    Vector3 dir = skyQuadTransform.position - transform.position;
		    // Zeroing y makes the quad face horizontally whatever the camera's pitch.
		    dir.y = 0;

		    // 2·tan(fov/2) is the view height per unit of distance. At 60 degrees it is about
		    // 1.155, which gives a quad about 1386 units high and 1.7777778 times that wide.
		    float depth = 2f * Mathf.Tan((cam.fieldOfView / 2) * Mathf.Deg2Rad);
		    float quadSize = depth * size;
		    skyQuadTransform.localScale = new Vector3(quadSize * 1.7777778f, quadSize, 1);
		    skyQuadTransform.rotation = Quaternion.LookRotation(dir, upVector);

		    Vector3 pos = skyQuadTransform.position;
		    // The quad drops as the camera rises: with the defaults, a camera at y 121 puts it at
		    // -500 + 161 = -339.
		    pos.y = -(transform.position.y / this.horizonDistance) * 500f + horizonOffset;
		    skyQuadTransform.position = pos;

            if (moon != null)
            {
                moon.position = transform.position + new Vector3(209, 70, 246);
                moon.rotation = skyQuadTransform.rotation;
            }
        }
    }
}
