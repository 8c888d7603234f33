/*
 * Builds a row of page dots by cloning a template, centers them under this transform and sizes an
 * optional background behind them. The active page's dot gets On and the rest get Off. Setting
 * NumberOfPages or Pages destroys and rebuilds every dot and resets the active page to 0.
 * Disabling or destroying the component clears them.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelDots : MonoBehaviour {
	
	public Material On;
	public Material Off;
	public GameObject dot;
	public GameObject background;
	public Vector2 dotSize = new Vector2(0.1f, 0.1f);
	public float spaceBetweenDots = 0.01f;
	
	private int numberOfPages;
	
	public int NumberOfPages{
		get { return numberOfPages; }
		set { 
			numberOfPages = value;
			CreateDots();
		}
	}
	
	private List<GameObject> dots;
	private int activePage;
	
	void Awake () {
		// Hides the template so only the clones show as dots.
		dot.active = false;

		NumberOfPages = 10;
	}
	
	void OnDestroy(){
		ClearDots();
	}
	
	void OnDisable(){
		ClearDots();
	}
	
	void CreateDots(){
		if( dots == null ){
			dots = new List<GameObject>();
		}
		
		ClearDots();
		
		for(int i = 0; i < numberOfPages; ++i){
			GameObject newDot = (GameObject)GameObject.Instantiate(dot);
			newDot.transform.parent = transform;
			dots.Add( newDot );
		}	
		AlignDots();
		ActivePage = 0;
	}
	
	void ClearDots(){
		if( dots == null ) return;
		
		if(Application.isPlaying){
			foreach(GameObject d in dots){
				GameObject.Destroy( d );
			}
		} else {
			foreach(GameObject d in dots){
				GameObject.DestroyImmediate( d );
			}			
		}
		
		dots.Clear();
	}
	void AlignDots(){
		// With 3 dots, dotSize.x 0.1 and spacing 0.01: width = 0.6 + 0.02 = 0.62, pitch 0.21, and
		// the first x = -0.31 + 0.1 = -0.21, giving -0.21, 0 and 0.21, a centered row.
		float totalWidth = dots.Count * dotSize.x*2 + (dots.Count-1)*spaceBetweenDots;
		float pitch = (spaceBetweenDots + dotSize.x*2);
		float xPos = -totalWidth*0.5f+dotSize.x;
		
		foreach(GameObject d in dots){
			d.transform.localScale = new Vector3(dotSize.x, dotSize.y, 1.0f);
			d.transform.localPosition = new Vector3(xPos, 0.0f, 0.0f);
			
			xPos += pitch;
		}
		
		if( background != null ){
			background.transform.localScale = new Vector3(totalWidth, dotSize.y*2+0.01f, 1.0f);
		}
	}
	
	public int ActivePage{
		get { return activePage; }
		set {
			activePage = value;
			
			for(int d = 0; d < dots.Count; ++d){
				dots[d].renderer.material = (d == activePage) ? On : Off;
			}
		}
	}
	
	[Instantiator.SerializeProperty]
	public int Pages{
		get { return NumberOfPages; }
		set { NumberOfPages = value; }
	}
	
}
