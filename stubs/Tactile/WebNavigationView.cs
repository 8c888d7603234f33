// Stand-in for the maker's in-app web view: none is ever opened here, so closing them has nothing to close.
public static class WebNavigationView
{
	public static void CloseAnyWebViews()
	{
	}
}
