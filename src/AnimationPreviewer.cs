/*
 * Loads the skin's animations at start and applies timeScale to global Unity time every frame.
 */
using UnityEngine;

public class AnimationPreviewer : MonoBehaviour {

    public GamePlayerSkin skin;

    public Camera previewCamera;

    public Quaternion rotation;

    public float distance;

    public float timeScale = 1;

	// Use this for initialization
	void Start () {
        skin.LoadAnimations();
    }

    private void Update() {
        Time.timeScale = timeScale;
    }
}
