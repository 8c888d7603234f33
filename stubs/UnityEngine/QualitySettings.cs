// Stand-in for UnityEngine.QualitySettings and UnityEngine.BlendWeights (engine API): plain quality switches.
using System;

namespace UnityEngine
{
	public enum BlendWeights
	{
		OneBone = 1,
		TwoBones = 2
	}

	public static class QualitySettings
	{
		public static int vSyncCount = 1;
		public static BlendWeights blendWeights = BlendWeights.TwoBones;
	}
}
