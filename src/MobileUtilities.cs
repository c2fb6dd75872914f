using System;
using UnityEngine;

/// <summary>
/// Device queries and native calls (screen shape, memory, other apps, sharing). On this host no
/// other app is installed and shares are only logged.
/// </summary>
public static class MobileUtilities
{
	public static void InitAndroid()
	{
		Debug.Log("MobileUtilities initialised for " + PlatformUtilities.GetCurrentPlatform());
	}

	/// <summary>
	/// Tall screens of the iPhone X kind (long side at least 2.1 times the short side).
	/// </summary>
	public static bool IsIPhoneX()
	{
		return GetAspect() >= 2.1f;
	}

	/// <summary>
	/// Screens close to 4:3, like tablets.
	/// </summary>
	public static bool IsScreen3_4()
	{
		return Math.Abs(GetAspect() - (4f / 3f)) < 0.05f;
	}

	public static long GetSystemMemory()
	{
		long bytes = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
		return bytes / (1024 * 1024);
	}

	public static bool IsAppInstalled(string inBundleID)
	{
		return false;
	}

	public static void LaunchApp(string inBundleID)
	{
		Debug.Log("LaunchApp : " + inBundleID + " is not installed");
	}

	public static void ShareOn(string inMessage, string inSubject, string inAppID, Action<bool> inCallback)
	{
		Debug.Log("Share on " + inAppID + " : " + inSubject + " - " + inMessage);
		if (inCallback != null)
		{
			inCallback(false);
		}
	}

	private static float GetAspect()
	{
		float w = Screen.width;
		float h = Screen.height;
		if (w <= 0f || h <= 0f)
		{
			return 0f;
		}
		return Math.Max(w, h) / Math.Min(w, h);
	}
}
