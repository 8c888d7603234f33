/*
 * Base for cells that a scrolling panel switches on and off by visibility. Each starts inactive.
 */
using UnityEngine;

public class UIScrollablePanelCell : UIContainer
{
	public object id;
	public bool excludeInAutoBounds;

	protected override void Awake()
	{
		gameObject.active = false;
	}

	public virtual void AppearInPanel()
	{

	}

	public virtual void DisappearFromPanel()
	{

	}

}
