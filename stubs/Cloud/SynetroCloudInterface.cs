// Stand-in for the maker's cloud request layer (SynetroCloudInterface, Response, AuthMode): JSON POSTs over WWW to the cloud.
using System;
using System.Collections;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public enum AuthMode
{
	Device,
	User
}

public class Response
{
	public Hashtable data;
	public object error;
}

public class SynetroCloudInterface
{
	private string host;
	private string bundleIdentifier;
	private string bundleVersion;
	private string deviceID;
	private string apsEnvironment;

	public SynetroCloudInterface(string host, string bundleIdentifier, string bundleVersion, string sharedSecret, string deviceID, string apsEnvironment)
	{
		this.host = host ?? string.Empty;
		this.bundleIdentifier = bundleIdentifier;
		this.bundleVersion = bundleVersion;
		this.deviceID = deviceID;
		this.apsEnvironment = apsEnvironment;
	}

	public IEnumerator StartRequest(string path, Hashtable body, AuthMode authMode, Response result)
	{
		Hashtable envelope = new Hashtable
		{
			{ "auth", new Hashtable {
				{ "mode", authMode.ToString() },
				{ "deviceId", deviceID },
				{ "bundleIdentifier", bundleIdentifier },
				{ "bundleVersion", bundleVersion },
				{ "apsEnvironment", apsEnvironment },
			}},
			{ "body", body ?? new Hashtable() },
		};
		WWW www = new WWW(host.TrimEnd('/') + path, Encoding.UTF8.GetBytes(CloudJson.Encode(envelope)));
		while (!www.isDone)
		{
			yield return null;
		}
		result.data = null;
		result.error = null;
		Hashtable reply = null;
		try
		{
			reply = CloudJson.Decode(www.text) as Hashtable;
		}
		catch (Exception)
		{
		}
		if (reply != null && reply["error"] != null)
		{
			result.error = reply["error"];
		}
		else if (www.error != null)
		{
			result.error = www.error;
		}
		else if (reply == null || !(reply["data"] is Hashtable))
		{
			result.error = "Malformed reply from " + path;
		}
		else
		{
			result.data = (Hashtable)reply["data"];
		}
	}
}

public static class CloudJson
{
	public static string Encode(object value)
	{
		return JsonConvert.SerializeObject(value);
	}

	public static object Decode(string json)
	{
		if (string.IsNullOrEmpty(json))
		{
			return null;
		}
		using (JsonTextReader reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None })
		{
			return Convert(JToken.ReadFrom(reader));
		}
	}

	private static object Convert(JToken token)
	{
		switch (token.Type)
		{
		case JTokenType.Object:
			Hashtable table = new Hashtable();
			foreach (JProperty p in ((JObject)token).Properties())
			{
				table[p.Name] = Convert(p.Value);
			}
			return table;
		case JTokenType.Array:
			ArrayList list = new ArrayList();
			foreach (JToken t in (JArray)token)
			{
				list.Add(Convert(t));
			}
			return list;
		case JTokenType.Integer:
		case JTokenType.Float:
			return token.Value<double>();
		case JTokenType.Boolean:
			return token.Value<bool>();
		case JTokenType.Null:
		case JTokenType.Undefined:
			return null;
		default:
			return token.Value<string>();
		}
	}
}
