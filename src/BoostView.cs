/*
 * Pre-run boost screen. Show refreshes and pre-warms the boost menu, clears the finished flag,
 * forces every child widget to update (inactive ones included) and hides both skip controls.
 * ShowSkip later reveals them with a 0.2 s scale-in. GoClicked hides the prompt and raises
 * OnGoClicked, unless the touch lands in a top corner.
 */
using UnityEngine;
using System;

public class BoostView : View, IGameView
{
	public BoostMenu boostMenu;

	//Tap to skip
	public GameObject tapToSkip;
	public GameObject SkipButton;

	bool isFinished = false;

	public Action OnGoClicked;

	public void Initialize (GameMenu gameMenu)
	{
		boostMenu.Initialize (gameMenu);
	}

	public void Show ()
	{
		boostMenu.UpdateButtons ();
		boostMenu.PreWarm ();
		isFinished = false;
		
		UIWidget[] widgets = gameObject.GetComponentsInChildren<UIWidget> (true);
		for (int i = 0; i < widgets.Length; ++i)
		{
			widgets[i].ForceUpdate();
		}
		
		tapToSkip.SetActive(false);
		SkipButton.SetActive(false);
	}

	public bool Finished
	{
		get
		{
			return isFinished;
		}
		set
		{
			isFinished = value;
		}
	}

	void GoClicked (UIEvent e)
	{
		//check if you pressed up high from left or right side.
		if (UICamera.currentTouch != null)
		{
			Vector2 pos = UICamera.currentTouch.pos;
			// A top corner is the top tenth of the screen within its left or right tenth; e.g. on
			// 1080x1920 a touch at (50, 1800) is ignored.
			bool didClickUp =
				(pos.x > (Screen.width*0.9f) || pos.x < (Screen.width*0.1f))
					&& pos.y > (Screen.height*0.9f);

			if (didClickUp)
				return;
		}
		
		tapToSkip.SetActive(false);
		
		//Run start
		if (OnGoClicked != null)
			OnGoClicked();
	}

	public void ShowSkip()
	{
		if (tapToSkip.activeSelf)
			return;

		tapToSkip.SetActive(true);
		SkipButton.SetActive(true);
		
		FiberCtrl.Pool.Run( FiberAnimations.ScaleTransform(tapToSkip.transform, Vector3.zero, Vector3.one, AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f), 0.2f), false);
	}
}
