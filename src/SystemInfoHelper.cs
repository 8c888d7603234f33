using System;
using UnityEngine;

/// <summary>
/// What the game needs to know about the app build and the device.
/// </summary>
public static class SystemInfoHelper
{
	private const string PREFS_DEVICE_ID = "SystemInfoHelperDeviceID";

	public static string BundleIdentifier
	{
		get { return "com.example.game"; }
	}

	/// <summary>
	/// The build number; it must parse as an int.
	/// </summary>
	public static string BundleVersion
	{
		get { return "1"; }
	}

	public static string BundleShortVersion
	{
		get { return "1.0"; }
	}

	/// <summary>
	/// Made once per install and kept in the prefs.
	/// </summary>
	public static string DeviceID
	{
		get
		{
			string id = PlayerPrefs.GetString(PREFS_DEVICE_ID, string.Empty);
			if (string.IsNullOrEmpty(id))
			{
				id = Guid.NewGuid().ToString("N");
				PlayerPrefs.SetString(PREFS_DEVICE_ID, id);
				PlayerPrefs.Save();
			}
			return id;
		}
	}

	/// <summary>
	/// The advertising id; this device has no separate one, so it is the device id.
	/// </summary>
	public static string AID
	{
		get { return DeviceID; }
	}

	public static bool IsLowPerformanceDevice()
	{
		return SystemInfo.processorCount < 2;
	}

	public static bool IsLowMemoryDevice()
	{
		return SystemInfo.systemMemorySize < 512;
	}

	/// <summary>
	/// Tablets have a squarer screen than phones (4:3 against 3:2 and longer).
	/// </summary>
	public static bool IsTablet()
	{
		float longSide = Mathf.Max(Screen.width, Screen.height);
		float shortSide = Mathf.Min(Screen.width, Screen.height);
		return shortSide > 0 && longSide / shortSide < 1.45f;
	}
}
