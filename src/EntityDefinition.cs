/*
 * Base for design-time definitions; Initialize stores the configuration manager that price and
 * token lookups read, then runs a subclass hook.
 */
using System;
using UnityEngine;

[System.Serializable]
public abstract class EntityDefinition<T>
{
	public string ID;
	public int Order;

	private ConfigurationManager configurationManager;
	public ConfigurationManager ConfigurationManager { get { return configurationManager; } }
	
	public void Initialize(ConfigurationManager configurationManager)
	{
		this.configurationManager = configurationManager;
		OnInitialize();
	}

	protected virtual void OnInitialize() { }
}
