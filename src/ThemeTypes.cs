/// <summary>
/// Six theme types, with NewYork at zero through SHA at five.
/// </summary>
public enum ThemeTypes
{
	NewYork,
	Rio,
	SF,
	HA,
	XM,
	SHA
}
