/// <summary>
/// What kind of build this is and where its remote assets live. This is a local build: data
/// files come from Resources, not from a CDN, and it is not a Facebook canvas build.
/// </summary>
public static class PlatformUtilities
{
	public enum Platform
	{
		Android = 0,
		iOS
	}

	/// <summary>
	/// The platform the data files are matched against (ads, more games, version info).
	/// </summary>
	public static Platform pCurrentPlatform = Platform.Android;

	public static Platform GetCurrentPlatform()
	{
		return pCurrentPlatform;
	}

	public static bool IsEditor()
	{
		return false;
	}

	public static bool IsLocalBuild()
	{
		return true;
	}

	public static bool IsUnityFacebook()
	{
		return false;
	}

	public static bool IsFBSimulation()
	{
		return false;
	}

	public static string GetBuildServerType()
	{
		return "Local";
	}

	/// <summary>
	/// The device model the quality settings are matched against; this host is a desktop.
	/// </summary>
	public static string pDeviceModel = "Desktop";

	public static string GetDeviceModel()
	{
		return pDeviceModel;
	}

	/// <summary>
	/// The CDN root from the product config (DataPath).
	/// </summary>
	public static string GetCDNBasePath()
	{
		SelneRa.ProductConfig config = SelneRa.ProductConfig.pInstance;
		string path = config != null ? config.DataPath : null;
		return string.IsNullOrEmpty(path) ? "http://cdn.example" : path.TrimEnd('/');
	}

	/// <summary>
	/// The CDN address of an asset built for the current platform: CDN/Platform/name.
	/// </summary>
	public static string GetPlatformAssetPath(string inAssetName)
	{
		return GetCDNBasePath() + "/" + GetCurrentPlatform().ToString() + "/" + inAssetName;
	}
}
