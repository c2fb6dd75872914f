// Stand-in for Photon PUN in offline mode: rooms exist in this process, the local player is the master client of
// the room it made or joined; out of a room it stands in the offline room.
using System;
using System.Collections.Generic;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonNetwork
{
	public const int MAX_VIEW_IDS = 1000;

	private static readonly PhotonPlayer mPlayer = new PhotonPlayer(true, 1, string.Empty);
	private static readonly Room mRoom = new Room("offline room");
	// The rooms made in this process, by name; a room goes when its last player (the local one) leaves it.
	private static readonly Dictionary<string, Room> mRooms = new Dictionary<string, Room>();
	private static Room mJoinedRoom;
	private static readonly PhotonPlayer[] mNoPlayers = new PhotonPlayer[0];
	private static readonly List<int> mManuallyAllocatedViewIds = new List<int>();
	private static readonly Dictionary<int, PhotonView> mViews = new Dictionary<int, PhotonView>();
	private static int mLastUsedViewSubId;
	private static int mLastUsedSceneViewSubId;

	public static PhotonPlayer player
	{
		get { return mPlayer; }
	}

	public static PhotonPlayer[] playerList
	{
		get { return new[] { mPlayer }; }
	}

	// Opponents are the game's own bots, so no other Photon player is ever in the room.
	public static PhotonPlayer[] otherPlayers
	{
		get { return mNoPlayers; }
	}

	public static Room room
	{
		get { return mJoinedRoom ?? mRoom; }
	}

	// Makes the named room and joins it: OnCreatedRoom and OnJoinedRoom, or OnPhotonCreateRoomFailed when
	// a room of that name exists.
	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers = null)
	{
		if (mJoinedRoom != null || mRooms.ContainsKey(roomName))
		{
			SendMonoMessage("OnPhotonCreateRoomFailed", new object[] { new object[] { (short)32766, "A game with the specified id already exist." } });
			return false;
		}
		Room created = new Room(roomName);
		if (roomOptions != null)
		{
			created.IsOpen = roomOptions.IsOpen;
			created.IsVisible = roomOptions.IsVisible;
			created.MaxPlayers = roomOptions.MaxPlayers;
			if (roomOptions.CustomRoomProperties != null)
			{
				MergeProperties(created.CustomProperties, roomOptions.CustomRoomProperties);
			}
		}
		mRooms[roomName] = created;
		mJoinedRoom = created;
		SendMonoMessage("OnCreatedRoom");
		SendMonoMessage("OnJoinedRoom");
		return true;
	}

	// Joins the named room of this process: OnJoinedRoom, or OnPhotonJoinRoomFailed (32758) when there is
	// no such open room.
	public static bool JoinRoom(string roomName)
	{
		Room found;
		if (mJoinedRoom != null || !mRooms.TryGetValue(roomName, out found) || !found.IsOpen)
		{
			SendMonoMessage("OnPhotonJoinRoomFailed", new object[] { new object[] { (short)32758, "Game does not exist" } });
			return false;
		}
		mJoinedRoom = found;
		SendMonoMessage("OnJoinedRoom");
		return true;
	}

	// Joins an open, visible room whose properties match: OnJoinedRoom, or OnPhotonRandomJoinFailed (32760).
	public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
	{
		if (mJoinedRoom == null)
		{
			foreach (Room candidate in mRooms.Values)
			{
				if (candidate.IsOpen && candidate.IsVisible && (expectedMaxPlayers == 0 || candidate.MaxPlayers == expectedMaxPlayers) && MatchesExpected(candidate.CustomProperties, expectedCustomRoomProperties))
				{
					mJoinedRoom = candidate;
					SendMonoMessage("OnJoinedRoom");
					return true;
				}
			}
		}
		SendMonoMessage("OnPhotonRandomJoinFailed", new object[] { new object[] { (short)32760, "No match found" } });
		return false;
	}

	// Offline there is no server to leave: the local player leaves its room.
	public static void Disconnect()
	{
		LeaveRoom();
	}

	public static bool LeaveRoom()
	{
		if (mJoinedRoom == null)
		{
			return false;
		}
		mRooms.Remove(mJoinedRoom.Name);
		mJoinedRoom = null;
		SendMonoMessage("OnLeftRoom");
		return true;
	}

	public static bool inRoom
	{
		get { return mRoom != null; }
	}

	public static bool isMasterClient
	{
		get { return inRoom; }
	}

	public static double time
	{
		get { return Time.time; }
	}

	// Null until a friend list is fetched, as in Photon.
	public static List<FriendInfo> Friends { get; internal set; }

	// Photon names a client that connects under no user id of its own by one it makes up.
	private static readonly string mUserId = Guid.NewGuid().ToString("N");

	// Asks which of the named users are online: a user is online while a player of this process is connected under
	// that id (here only the local player), in its room if it is in one. The answer is Friends, told by
	// OnUpdatedFriendList.
	public static bool FindFriends(string[] friendsToFind)
	{
		if (friendsToFind == null || friendsToFind.Length == 0)
		{
			return false;
		}
		List<FriendInfo> friends = new List<FriendInfo>();
		foreach (string name in friendsToFind)
		{
			bool online = name == mUserId;
			friends.Add(new FriendInfo { Name = name, IsOnline = online, Room = online && mJoinedRoom != null ? mJoinedRoom.Name : null });
		}
		Friends = friends;
		SendMonoMessage("OnUpdatedFriendList");
		return true;
	}

	public static List<int> manuallyAllocatedViewIds
	{
		get { return mManuallyAllocatedViewIds; }
	}

	public static int AllocateViewID()
	{
		return AllocateFor(mPlayer.ID, ref mLastUsedViewSubId);
	}

	public static int AllocateSceneViewID()
	{
		return AllocateFor(0, ref mLastUsedSceneViewSubId);
	}

	private static int AllocateFor(int ownerId, ref int lastSubId)
	{
		for (int i = 1; i < MAX_VIEW_IDS; i++)
		{
			int subId = (lastSubId + i) % MAX_VIEW_IDS;
			if (subId == 0)
			{
				continue;
			}
			int viewId = ownerId * MAX_VIEW_IDS + subId;
			if (!mViews.ContainsKey(viewId) && !mManuallyAllocatedViewIds.Contains(viewId))
			{
				lastSubId = subId;
				mManuallyAllocatedViewIds.Add(viewId);
				return viewId;
			}
		}
		throw new Exception("Owner " + ownerId + " has no free view ID left.");
	}

	internal static void RegisterView(PhotonView view, int oldId)
	{
		PhotonView registered;
		if (oldId != 0 && mViews.TryGetValue(oldId, out registered) && registered == view)
		{
			mViews.Remove(oldId);
		}
		if (view.viewID != 0)
		{
			mViews[view.viewID] = view;
		}
	}

	internal static void UnregisterView(PhotonView view)
	{
		PhotonView registered;
		if (mViews.TryGetValue(view.viewID, out registered) && registered == view)
		{
			mViews.Remove(view.viewID);
		}
	}

	internal static bool MatchesExpected(Hashtable current, Hashtable expected)
	{
		if (expected == null)
		{
			return true;
		}
		foreach (KeyValuePair<object, object> pair in expected)
		{
			if (!Equals(current[pair.Key], pair.Value))
			{
				return false;
			}
		}
		return true;
	}

	internal static void MergeProperties(Hashtable target, Hashtable changes)
	{
		foreach (KeyValuePair<object, object> pair in changes)
		{
			if (pair.Value == null)
			{
				target.Remove(pair.Key);
			}
			else
			{
				target[pair.Key] = pair.Value;
			}
		}
	}

	// Calls the named callback on every MonoBehaviour in the scene that has it, as Photon does.
	internal static void SendMonoMessage(string methodName, params object[] parameters)
	{
		foreach (MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
		{
			MethodInfo method = FindMethod(behaviour.GetType(), methodName, parameters.Length);
			if (method != null)
			{
				method.Invoke(behaviour, parameters);
			}
		}
	}

	private static MethodInfo FindMethod(Type type, string name, int parameterCount)
	{
		for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (method.Name == name && method.GetParameters().Length == parameterCount)
				{
					return method;
				}
			}
		}
		return null;
	}
}
