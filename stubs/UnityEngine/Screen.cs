// Stand-in for UnityEngine.Screen (engine API): the device screen size, portrait 640x960 unless set.
using System;

namespace UnityEngine
{
	public static class Screen
	{
		public static int width = 640;
		public static int height = 960;
	}
}
