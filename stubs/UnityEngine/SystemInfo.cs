// Stand-in for UnityEngine.SystemInfo (engine API): fixed values describing the stand-in device.
using System;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceModel { get { return "StandIn Phone"; } }
		public static string operatingSystem { get { return "Android OS 4.4.2 / API-19"; } }
		public static int processorCount { get { return 4; } }
		public static int systemMemorySize { get { return 2048; } }
	}
}
