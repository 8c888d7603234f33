/*
 * Switches a tab button between its on and off objects when IsActive is set, hides the badge in
 * Awake, and forwards OnEnable and OnDisable to optional callbacks.
 */
using UnityEngine;
using System;

public class MainMenuTabButton : MonoBehaviour
{
	public GameObject on;
	public GameObject off;
	public GameObject badge;

	private bool isActive;


	public bool IsActive
    {
        get { return this.isActive; }
        // The setter refreshes the on/off objects every time, even when the value is unchanged.
        set
        {
            this.isActive = value;
            UpdateUI();
        }
    }
    
    private void Awake()
    {
        if(this.badge != null)
        {
            this.badge.SetActive(false);
        }
    }

    private void UpdateUI()
    {
        this.on.SetActive(this.IsActive);
		this.off.SetActive(!this.IsActive);
    }

	public System.Action OnEnableHandler;
	public System.Action OnDisableHandler;

	private void OnEnable()
	{
		if(this.OnEnableHandler != null)
		{
			OnEnableHandler();
		}
	}

    private void OnDisable()
	{
		if(this.OnDisableHandler != null)
		{
			OnDisableHandler();
		}
	}
}
