/*
 * Shows one page at a time by growing the selected pivot each frame and shrinking the others four
 * times as fast. ForcePageSwitch jumps straight to the end state.
 */
using UnityEngine;

public class PageSelector : MonoBehaviour
{
	public PageSelectorPivot[] pages;

	private int selectedPage;

	public int SelectedPage
	{
		get
		{
			return selectedPage;
		}
		set
		{
			selectedPage = value;
		}
	}

	public void ForcePageSwitch()
	{
		for (int i = 0; i < pages.Length; i++)
		{
			if (selectedPage == i)
			{
				pages[i].FadeProgress = 1;
				pages[i].FadeIn(0);
			}
			else
			{
				pages[i].FadeProgress = 0.1f;
				pages[i].FadeOut(0.1f);
			}
		}
	}

	private void Update()
	{
		// At 3 per second, fading in from 0 to 1 takes about a third of a second, and fading out
		// takes about a twelfth.
		float speed = Time.deltaTime * 3;

		for (int i = 0; i < pages.Length; i++)
		{
			if (selectedPage == i)
			{
				pages[i].FadeIn(speed);
			}
            else
            {
                pages[i].FadeOut(speed * 4);
            }
		}
	}
}
