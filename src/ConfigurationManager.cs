using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Holds the game's Configuration. It starts from the default shipped as the TextAsset
/// "Configuration" (JSON) and tells listeners whenever it is loaded again.
/// </summary>
public class ConfigurationManager
{
	private const string DEFAULT_CONFIGURATION = "Configuration";

	private readonly CloudClient cloudClient;

	public event Action<Configuration> ConfigurationUpdated;

	public Configuration Config { get; private set; }

	public ConfigurationManager(CloudClient cloudClient)
	{
		this.cloudClient = cloudClient;
		Config = LoadDefault();
	}

	public IEnumerator LoadConfigurationCr()
	{
		yield return null;

		Config = LoadDefault();

		if (ConfigurationUpdated != null)
		{
			ConfigurationUpdated(Config);
		}
	}

	static Configuration LoadDefault()
	{
		TextAsset asset = Resources.Load(DEFAULT_CONFIGURATION, typeof(TextAsset)) as TextAsset;
		if (asset != null && !string.IsNullOrEmpty(asset.text))
		{
			Hashtable table = MiniJsonExtensions.hashtableFromJson(asset.text);
			if (table != null)
			{
				return JsonSerializer.HashtableToObject<Configuration>(table);
			}
		}
		return new Configuration();
	}
}
