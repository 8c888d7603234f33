// Stand-in for UnityEngine.Time (engine API): game and real time advanced by the frame loop.
namespace UnityEngine
{
	public static class Time
	{
		public static float time;
		public static float deltaTime;
		public static float timeScale = 1f;
		public static float realtimeSinceStartup;
		public static int frameCount;
		public static float maximumDeltaTime;

		internal static void Reset()
		{
			time = 0f;
			deltaTime = 0f;
			timeScale = 1f;
			realtimeSinceStartup = 0f;
			frameCount = 0;
			maximumDeltaTime = 0f;
		}
	}
}
