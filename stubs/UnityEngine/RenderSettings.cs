// Stand-in for UnityEngine.RenderSettings and UnityEngine.FogMode (engine API): plain scene fog settings.
using System;

namespace UnityEngine
{
	public enum FogMode
	{
		Linear = 1,
		Exponential = 2,
		ExponentialSquared = 3
	}

	public static class RenderSettings
	{
		public static bool fog;
		public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static FogMode fogMode = FogMode.ExponentialSquared;
		public static float fogDensity = 0.01f;
		public static float fogStartDistance;
		public static float fogEndDistance = 300f;
	}
}
