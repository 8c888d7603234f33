/// <summary>
/// An empty class with no members. UserSettingsManager creates one and stores it under
/// "specialEvent".
/// </summary>
public class SpecialEventManager
{


	
}
