using System;
using UnityEngine;

/// <summary>
/// The build's own settings, shipped as the Resources asset "ProductSettings": the app name (which
/// also names the product config file), the build number and the version of each platform's build.
/// </summary>
public class ProductSettings : ScriptableObject
{
	public const string ASSET_NAME = "ProductSettings";

	/// <summary>
	/// The version of the build for one platform.
	/// </summary>
	[Serializable]
	public class ProductInfo
	{
		public PlatformUtilities.Platform Platform = PlatformUtilities.Platform.Android;
		public string Version = "1.0.0";
	}

	public string _AppName = "SoccerGame";
	public string _BuildNumber = "1";
	public ProductInfo[] _ProductInfo = null;

	private static ProductSettings mInstance = null;

	/// <summary>
	/// Loaded from Resources on first use; a missing asset gives the defaults above.
	/// </summary>
	public static ProductSettings pInstance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = Resources.Load<ProductSettings>(ASSET_NAME);
				if (mInstance == null)
				{
					Debug.LogError("ProductSettings : Resources/" + ASSET_NAME + " not found, using defaults.");
					mInstance = CreateInstance<ProductSettings>();
				}
			}
			return mInstance;
		}
	}

	/// <summary>
	/// The entry for the platform this build runs on, null when the settings list none.
	/// </summary>
	public static ProductInfo GetCurrentProductInfo()
	{
		ProductInfo[] infos = pInstance._ProductInfo;
		if (infos == null)
		{
			return null;
		}
		PlatformUtilities.Platform platform = PlatformUtilities.GetCurrentPlatform();
		return Array.Find(infos, e => e != null && e.Platform == platform);
	}

	/// <summary>
	/// The current platform's version, or the application's version when none is listed.
	/// </summary>
	public static string GetProductVersion()
	{
		ProductInfo info = GetCurrentProductInfo();
		return (info != null && !string.IsNullOrEmpty(info.Version)) ? info.Version : Application.version;
	}
}
