/*
 * Marks properties that Instantiator2 publishes; ShowInInspector defaults to true.
 */
using System;

public class ShowInPrefab : Attribute
{
	public bool ShowInInspector;

	public ShowInPrefab()
	{
		ShowInInspector = true;
	}

	public ShowInPrefab(bool showInInspector)
	{
		ShowInInspector = showInInspector;
	}
}
