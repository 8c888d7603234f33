/*
 * Extends ButtonGroup so each new selection also eases the first scroll panel found under the
 * selection roots toward that button over 0.3 seconds. Refresh must run to find the panel; until
 * then, selection changes only blink.
 */
using System.Collections;
using UnityEngine;

public class ScrollGroup : ButtonGroup
{
	private Fibers.Fiber scrollFiber;

	private UIScrollableHorizontalPanelBase scrollPanel;

	protected override void OnSelectedChanged(Transform previous, Transform current)
	{
		base.OnSelectedChanged(previous, current);

		if(current != null && scrollPanel != null)
		{
			float sourceHeight = scrollPanel.ScrollRoot.localPosition.y +
			                     scrollPanel.size.y/2;
				
			// Unlike GridScrollGroup, this uses world-space y: the button's height above the
			// panel's origin, less the source height.
			float destHeight = current.position.y - scrollPanel.transform.position.y -
			                    sourceHeight;


			if(scrollFiber != null)
			{
				scrollFiber.Terminate();
			}

			scrollFiber = new Fibers.Fiber(ScrollToPosition(sourceHeight,-destHeight));
		}
	}

	public override void Refresh()
	{
		base.Refresh();

		scrollPanel = null;
		foreach(Transform root in selectionRoots)
		{
			if(scrollPanel == null)
			{
				scrollPanel = root.gameObject.GetComponentInChildren<UIScrollableHorizontalPanelBase>();
			}
		}
	}

	/// <summary>
	/// Replaces ButtonGroup's handler without calling it, so entering or leaving the group only
	/// stops a running scroll.
	/// </summary>
	protected override void OnIsInGroupChanged()
	{
		if(scrollFiber != null)
		{
			scrollFiber.Terminate();
		}
	}

	private System.Collections.IEnumerator ScrollToPosition(float sourceHeight, float destHeight)
	{
		float totalTime = 0.3f;
		float currentTime = 0;

		while(currentTime < totalTime)
		{
			float currentScroll = Mathf.Lerp(sourceHeight, destHeight,currentTime / totalTime);
			scrollPanel.SetScroll(new Vector2(0,currentScroll));

			currentTime += Time.deltaTime;
			yield return null;
		}
	}
}
