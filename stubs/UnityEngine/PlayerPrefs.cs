// Stand-in for UnityEngine.PlayerPrefs (engine API): typed key/values persisted to PlayerPrefs.json in Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private static readonly object s_Lock = new object();
		private static Dictionary<string, object> s_Values;
		private static string s_LoadedFrom;

		private static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		private static Dictionary<string, object> Values
		{
			get
			{
				string path = FilePath;
				if (s_Values == null || s_LoadedFrom != path)
				{
					s_Values = Load(path);
					s_LoadedFrom = path;
				}
				return s_Values;
			}
		}

		private static Dictionary<string, object> Load(string path)
		{
			Dictionary<string, object> values = new Dictionary<string, object>();
			if (!File.Exists(path))
			{
				return values;
			}
			JsonTextReader reader = new JsonTextReader(new StringReader(File.ReadAllText(path)));
			reader.DateParseHandling = DateParseHandling.None;
			foreach (JProperty p in JObject.Load(reader).Properties())
			{
				switch (p.Value.Type)
				{
					case JTokenType.Integer: values[p.Name] = (int)p.Value; break;
					case JTokenType.Float: values[p.Name] = (float)p.Value; break;
					default: values[p.Name] = (string)p.Value; break;
				}
			}
			return values;
		}

		private static T Get<T>(string key, T defaultValue)
		{
			lock (s_Lock)
			{
				object v;
				return Values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
			}
		}

		/// <summary>
		/// Each set writes the file at once, while Unity keeps changes in memory until Save or
		/// quit.
		/// </summary>
		private static void Set(string key, object value)
		{
			lock (s_Lock)
			{
				Values[key] = value;
				Write();
			}
		}

		private static void Write()
		{
			JObject json = new JObject();
			foreach (KeyValuePair<string, object> kv in Values)
			{
				json[kv.Key] = JToken.FromObject(kv.Value);
			}
			string path = FilePath;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			string temp = path + ".tmp";
			File.WriteAllText(temp, json.ToString());
			File.Move(temp, path, true);
		}

		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? string.Empty); }

		public static bool HasKey(string key)
		{
			lock (s_Lock)
			{
				return Values.ContainsKey(key);
			}
		}

		public static void DeleteKey(string key)
		{
			lock (s_Lock)
			{
				if (Values.Remove(key))
				{
					Write();
				}
			}
		}

		public static void Save()
		{
			lock (s_Lock)
			{
				Write();
			}
		}
	}
}
