/// <summary>
/// Follows the configuration for the special event, whose images the menus show while it runs.
/// </summary>
public class SpecialEventImageManager
{
	private readonly ConfigurationManager configurationManager;

	public SpecialEventImageManager(ConfigurationManager configurationManager)
	{
		this.configurationManager = configurationManager;
	}
}
