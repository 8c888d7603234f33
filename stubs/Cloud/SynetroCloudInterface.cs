// Stand-in for the maker's cloud request layer (SynetroCloudInterface, Response, AuthMode): JSON POSTs over WWW to the cloud.
using System;
using System.Collections;
using System.Text;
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
		WWW www = new WWW(host.TrimEnd('/') + path, Encoding.UTF8.GetBytes(MiniJSON.jsonEncode(envelope)));
		while (!www.isDone)
		{
			yield return null;
		}
		result.data = null;
		result.error = null;
		Hashtable reply = null;
		try
		{
			reply = MiniJSON.jsonDecode(www.text) as Hashtable;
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
