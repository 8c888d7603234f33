// Stand-in for small UnityEngine enums (engine API): SendMessageOptions, HideFlags, RuntimePlatform.
namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}

	public enum HideFlags
	{
		None = 0,
		DontSave = 4,
		HideAndDontSave = 13
	}

	public enum RuntimePlatform
	{
		Android = 11,
		LinuxPlayer = 13
	}
}
