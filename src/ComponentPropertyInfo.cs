/*
 * Links a reflected property to its owning component and an inspector-visibility flag.
 */
using System.Reflection;
using UnityEngine;

public class ComponentPropertyInfo
{
	public PropertyInfo propertyInfo;
	public MonoBehaviour component;
	public bool showInInspector;
}
