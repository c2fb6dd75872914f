// Stand-in for Photon PUN (offline in this process): players, rooms, friends and the enums and attribute the scripts name.
using System;
using ExitGames.Client.Photon;

public enum PhotonTargets
{
	Others,
	OthersBuffered,
	AllBufferedViaServer
}

public enum OwnershipOption
{
	Fixed,
	Takeover,
	Request
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPCAttribute : Attribute
{
}

public class PhotonPlayer
{
	private readonly Hashtable mCustomProperties = new Hashtable();

	public PhotonPlayer(bool isLocal, int actorID, string name)
	{
		IsLocal = isLocal;
		ID = actorID;
		NickName = name;
	}

	public int ID { get; private set; }

	public bool IsLocal { get; private set; }

	public string NickName { get; set; }

	public bool IsInactive { get; set; }

	/// <summary>
	/// Here only the local player can report being master, and only when
	/// PhotonNetwork.isMasterClient is true; a remote player always gives false. In Photon PUN, any
	/// player whose ID matches the room's master client gives true.
	/// </summary>
	public bool IsMasterClient
	{
		get { return PhotonNetwork.isMasterClient && IsLocal; }
	}

	public Hashtable CustomProperties
	{
		get { return mCustomProperties; }
	}

	// Stores the values (a null value removes its key) and raises OnPhotonPlayerPropertiesChanged; with expected values
	// the change applies only while every expected key still holds its expected value.
	public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
	{
		if (propertiesToSet == null || !PhotonNetwork.MatchesExpected(mCustomProperties, expectedValues))
		{
			return;
		}
		PhotonNetwork.MergeProperties(mCustomProperties, propertiesToSet);
		PhotonNetwork.SendMonoMessage("OnPhotonPlayerPropertiesChanged", (object)new object[] { this, propertiesToSet });
	}

	public override string ToString()
	{
		return "#" + ID.ToString("00") + " '" + NickName + "'" + (IsMasterClient ? "(master)" : string.Empty);
	}
}

public class RoomInfo
{
	protected Hashtable mCustomProperties = new Hashtable();

	public RoomInfo(string roomName)
	{
		Name = roomName;
		IsOpen = true;
		IsVisible = true;
	}

	public string Name { get; protected set; }

	public bool IsOpen { get; protected set; }

	public bool IsVisible { get; protected set; }

	public int MaxPlayers { get; protected set; }

	public Hashtable CustomProperties
	{
		get { return mCustomProperties; }
	}

	public override string ToString()
	{
		return "Room: '" + Name + "' " + (IsVisible ? "visible" : "hidden") + "," + (IsOpen ? "open" : "closed") + " " + MaxPlayers + " max";
	}
}

public class Room : RoomInfo
{
	public Room(string roomName) : base(roomName)
	{
	}

	public new bool IsOpen
	{
		get { return base.IsOpen; }
		set { base.IsOpen = value; }
	}

	public new bool IsVisible
	{
		get { return base.IsVisible; }
		set { base.IsVisible = value; }
	}

	// 0 means no limit, as in Photon; whoever opens the match sets it.
	public new int MaxPlayers
	{
		get { return base.MaxPlayers; }
		set { base.MaxPlayers = value; }
	}

	// Stores the values (a null value removes its key) and raises OnPhotonCustomRoomPropertiesChanged.
	public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
	{
		if (propertiesToSet == null || !PhotonNetwork.MatchesExpected(mCustomProperties, expectedValues))
		{
			return;
		}
		PhotonNetwork.MergeProperties(mCustomProperties, propertiesToSet);
		PhotonNetwork.SendMonoMessage("OnPhotonCustomRoomPropertiesChanged", propertiesToSet);
	}
}

public class RoomOptions
{
	public bool IsVisible = true;
	public bool IsOpen = true;
	public byte MaxPlayers;
	public int PlayerTtl;
	public Hashtable CustomRoomProperties;
}

public class TypedLobby
{
	public static readonly TypedLobby Default = new TypedLobby();
}

public class FriendInfo
{
	public string Name { get; internal set; }

	public bool IsOnline { get; internal set; }

	public string Room { get; internal set; }

	public bool IsInRoom
	{
		get { return IsOnline && !string.IsNullOrEmpty(Room); }
	}

	public override string ToString()
	{
		return string.Format("{0}\t is: {1}", Name, !IsOnline ? "offline" : (IsInRoom ? "playing" : "on master"));
	}
}
