/// <summary>
/// Three toast placements, Top, Bottom and Center, numbered zero to two.
/// </summary>
public enum GPGToastPlacement
{
	Top,
	Bottom,
	Center
}
