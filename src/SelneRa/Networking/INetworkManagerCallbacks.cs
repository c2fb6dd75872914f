namespace SelneRa.Networking
{
	/// <summary>
	/// A listener of the multiplayer manager; its event handler is given to CGMultiplayerManager.Init.
	/// </summary>
	public interface INetworkManagerCallbacks
	{
	}
}
