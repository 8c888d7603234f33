// The start: plays the engine's part (see shared/DESIGN.md, "The start").
using System;
using System.Linq;
using System.Text;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// Waits until no LoadingView exists and an IntroView is active in the hierarchy (3000 is the
	/// cap handed to RunUntil), prints the screen, then runs one console command per line until
	/// input ends or quit is requested.
	/// </summary>
	public static int Main(string[] args)
	{
		StandInServers.StartAll();
		Boot();
		EngineLoop.RunUntil(() =>
		{
			IntroView intro = UnityEngine.Object.FindObjectOfType<IntroView>();
			return UnityEngine.Object.FindObjectOfType<LoadingView>() == null && intro != null && intro.gameObject.activeInHierarchy;
		}, 3000);
		Console.WriteLine(Screenshot());
		string line;
		while (!EngineLoop.QuitRequested && (line = Console.ReadLine()) != null)
		{
			// Splits off the first word as the command and keeps the rest as its argument: "tap
			// UI/Play Button" gives "tap" and "UI/Play Button".
			string[] words = line.Trim().Split(new[] { ' ' }, 2);
			string arg = words.Length > 1 ? words[1].Trim() : "";
			switch (words[0])
			{
			case "tap":
				GameObject target = Find(arg);
				if (target == null)
					Console.WriteLine("no object " + arg);
				else
					target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
				EngineLoop.Run(2);
				break;
			case "key":
				// Parsing ignores case, so "space" names KeyCode.Space; an unknown name makes
				// Enum.Parse throw.
				Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
				EngineLoop.Run(2);
				break;
			case "touch":
				Input.Touch(new Vector2(Screen.width / 2f, Screen.height / 2f));
				EngineLoop.Run(2);
				break;
			case "wait":
				// Invariant culture, so "0.5" parses the same on every locale.
				EngineLoop.RunSeconds(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture));
				break;
			case "quit":
				Application.Quit();
				break;
			// Blank lines and unknown commands skip the screenshot below.
			case "":
				continue;
			default:
				Console.WriteLine("commands: tap <path>, key <KeyCode>, touch, wait <seconds>, quit");
				continue;
			}
			Console.WriteLine(Screenshot());
		}
		StandInServers.StopAll();
		return 0;
	}

	/// <summary>The first scene: one GameObject carrying LoadingView, filled like a prefab.</summary>
	public static LoadingView Boot()
	{
		GameObject go = new GameObject("LoadingView");
		// Kept inactive while the component is added, so LoadingView's Awake and OnEnable run only
		// after FillPlaceholders has run.
		go.SetActive(false);
		LoadingView view = go.AddComponent<LoadingView>();
		Resources.FillPlaceholders(view);
		go.SetActive(true);
		return view;
	}

	/// <summary>GameObject.Find, where a name may end in [i]: the i-th (from 0) of the same-named objects under its parent; a name * stands for any name.</summary>
	static GameObject Find(string path)
	{
		string[] parts = path.Split('/');
		// Plain GameObject.Find handles the whole path when no part has an index or *, or when the
		// first part does. For example, "UI/List/Item[2]" finds UI/List, then its third child
		// named Item.
		int indexed = Array.FindIndex(parts, p => p.EndsWith("]") || p == "*");
		if (indexed < 1)
			return GameObject.Find(path);
		GameObject found = GameObject.Find(string.Join("/", parts, 0, indexed));
		for (int i = indexed; i < parts.Length && found != null; i++)
		{
			int open = parts[i].LastIndexOf('[');
			string name = parts[i].EndsWith("]") && open > 0 ? parts[i].Substring(0, open) : parts[i];
			int index = name == parts[i] ? 0 : int.Parse(parts[i].Substring(open + 1, parts[i].Length - open - 2));
			Transform child = found.transform.Cast<Transform>().Where(t => name == "*" || t.name == name).ElementAtOrDefault(index);
			found = child != null ? child.gameObject : null;
		}
		// An inactive match counts as not found.
		return found != null && found.activeInHierarchy ? found : null;
	}

	/// <summary>The screen as text: the active views and the texts of their active labels.</summary>
	public static string Screenshot()
	{
		StringBuilder text = new StringBuilder();
		// Writes one line per active View: "[TypeName] label | label". The trailing newline is
		// trimmed.
		foreach (View view in UnityEngine.Object.FindObjectsOfType<View>().Where(v => v.gameObject.activeInHierarchy))
		{
			var labels = view.GetComponentsInChildren<UILabel>().Where(l => l.gameObject.activeInHierarchy && !string.IsNullOrEmpty(l.text));
			text.AppendLine("[" + view.GetType().Name + "] " + string.Join(" | ", labels.Select(l => l.text)));
		}
		return text.ToString().TrimEnd();
	}
}
