using UnityEngine;

public class BeachMenuSun : MonoBehaviour 
{
    public float TurnSpeed = 1f;
    public float GlowStrength = 1f;
    public float GlowSpeed = 1f;
    public AnimationCurve GlowCurve;

    private Vector3 scale;

	// Use this for initialization
	void Start()
    {
	    // The base scale is captured once so the pulse scales from it and doesn't compound.
	    scale = transform.localScale;
	}
	
	// Update is called once per frame
	void Update()
    {
        transform.Rotate(0, 0, TurnSpeed * Time.deltaTime);

        // A curve value of 0 shrinks the sun to nothing.
        transform.localScale = scale * GlowCurve.Evaluate(Time.time * GlowSpeed) * GlowStrength;
	}
}
