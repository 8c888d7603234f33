// The start: plays the engine's part (see shared/DESIGN.md, "The start").
public static class Program
{
	public static int Main(string[] args)
	{
		return 0;
	}
}
