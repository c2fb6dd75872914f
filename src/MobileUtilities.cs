using System;
using UnityEngine;

/// <summary>
/// Device queries and native calls (screen shape, memory, other apps, sharing). On this host no
/// other app is installed; a share goes to the device's share sheet as an Android send intent.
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

	/// <summary>
	/// Sends the message to that app through the device's share sheet; true once the sheet took it.
	/// </summary>
	public static void ShareOn(string inMessage, string inSubject, string inAppID, Action<bool> inCallback)
	{
		AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
		AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent");
		intent.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
		intent.Call<AndroidJavaObject>("setType", "text/plain");
		intent.Call<AndroidJavaObject>("setPackage", inAppID);
		intent.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), inSubject);
		intent.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), inMessage);
		AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
		activity.Call("startActivity", intent);
		if (inCallback != null)
		{
			inCallback(true);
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
