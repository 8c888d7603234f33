// Stand-in for UnityEngine.Application (engine API): platform facts, data folders, Quit and OpenURL.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static readonly List<string> OpenedURLs = new List<string>();

		public static int targetFrameRate = -1;

		public static bool isPlaying
		{
			get { return true; }
		}

		/// <summary>
		/// This value is fixed in the stub, whereas Unity reports the platform that is actually
		/// running.
		/// </summary>
		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.LinuxPlayer; }
		}

		public static SystemLanguage systemLanguage
		{
			get { return SystemLanguage.English; }
		}

		public static string dataPath
		{
			get { return AppContext.BaseDirectory; }
		}

		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				if (string.IsNullOrEmpty(path))
				{
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".skategame");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>
		/// Only records the URL, whereas Unity hands it to the operating system to open.
		/// </summary>
		public static void OpenURL(string url)
		{
			OpenedURLs.Add(url);
		}

		public static void Quit()
		{
			EngineLoop.QuitRequested = true;
			EngineLoop.Broadcast("OnApplicationQuit", null, false);
		}
	}
}
