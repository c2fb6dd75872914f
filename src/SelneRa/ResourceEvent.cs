namespace SelneRa
{
	/// <summary>
	/// What a ResourceManager load reports to its callback.
	/// </summary>
	public enum ResourceEvent
	{
		UNKNOWN = 0,
		PROGRESS,
		COMPLETE,
		WARNING,
		ERROR,
		ERROR_FAILED_TO_LOAD,
		FAIL,
		FAILED,
		SERVER_REQUEST_FAILED
	}

	/// <summary>
	/// Callback of ResourceManager loads: the event, the name or URL asked for, the loaded object
	/// (text as a string, an AssetBundle, a Texture, or the asset) and the caller's user data.
	/// </summary>
	public delegate void ResourceEventHandler(ResourceEvent inEvent, string inURL, object inObject, object inUserData);
}
