namespace SelneRa.Networking
{
	/// <summary>
	/// What a listener of the multiplayer manager handles: its network events (OnNetworkEventCallback,
	/// given to CGMultiplayerManager.Init) and the connection, lobby, room and player steps they stand for.
	/// </summary>
	public interface INetworkManagerCallbacks
	{
		void OnNetworkEventCallback(CGNetworkEventCode inEvent, params object[] eventData);
		void OnInitComplete();
		void OnInitFailed();
		void OnConnectedToServer();
		void OnConnectionLost(object[] causeData);
		void OnJoiningLobby();
		void OnLeavingLobby();
		void OnCreatingRoom();
		void OnJoiningRoom();
		void OnJoinRoomfailed();
		void OnLeavingRoom();
		void OnOtherPlayerConnected(object newPlayer);
		void OnOtherPlayerDisconnected(object playerDisconnected);
	}
}
