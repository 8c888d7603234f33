// Stand-in for UnityEngine.Random (engine API): seedable random numbers backed by System.Random.
using System;

namespace UnityEngine
{
	public static class Random
	{
		private static int s_Seed = Environment.TickCount;
		private static System.Random s_Random = new System.Random(s_Seed);

		public static int seed
		{
			get { return s_Seed; }
			set
			{
				s_Seed = value;
				s_Random = new System.Random(value);
			}
		}

		public static float value { get { return (float)s_Random.NextDouble(); } }

		public static float Range(float min, float max)
		{
			// This never returns max; Unity's float Range can.
			return min + (max - min) * (float)s_Random.NextDouble();
		}

		public static int Range(int min, int max)
		{
			return max <= min ? min : s_Random.Next(min, max);
		}
	}
}
