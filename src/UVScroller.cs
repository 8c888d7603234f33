/*
 * Scrolls the main texture offset at scrollSpeed units per second, adding it up each frame on the
 * material instance taken in Start.
 */
using UnityEngine;

public class UVScroller : MonoBehaviour {
	
	public Renderer renderer;
	public Vector2 scrollSpeed; 
	private Material material; 
	private Vector2 scrollOffset = Vector2.zero;
	
	void Start()
	{
		material = renderer.material;
	}
	
	void Update () {
		
		scrollOffset += scrollSpeed * Time.deltaTime;
		material.SetTextureOffset("_MainTex", scrollOffset);
	}
}
