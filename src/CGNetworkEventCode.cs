/// <summary>
/// Network events the multiplayer manager reports to its listeners.
/// </summary>
public enum CGNetworkEventCode
{
	ConnectedToServer = 0,
	JoinedLobby,
	LeftLobby,
	CreatedRoom,
	JoinedRoom,
	JoinRoomFailed,
	LeftRoom,
	ConnectionLost
}
