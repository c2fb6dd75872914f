using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelneRa.Networking
{
	public delegate void CGNetworkEventHandler(CGNetworkEventCode inEventCode, params object[] inEventObjects);

	/// <summary>
	/// The game's side of Photon: connection, lobby and room state, room properties and the network
	/// events told to the listeners (OnNetworkEventCall). Rooms are Photon's (PhotonNetwork.CreateRoom,
	/// JoinRoom, JoinRandomRoom), which offline live in this process; the local player is the master
	/// client of its room. Requests are answered on the next frame, a room after a round trip, as a server would; Photon calls
	/// OnJoinedRoom on the scene's behaviours, this the lobby's OnJoinedLobby.
	/// </summary>
	public class CGMultiplayerManager : MonoBehaviour
	{
		public const int DEFAULT_PLAYER_TTL = 60000;
		public const short ERROR_GAME_DOES_NOT_EXIST = 32758;
		public const short ERROR_OPERATION_NOT_ALLOWED = -3;

		private static CGMultiplayerManager mInstance = null;
		private const float ROOM_ROUND_TRIP = 0.5f;
		private static readonly Queue<Action> mPending = new Queue<Action>();
		private static bool mIsConnecting = false;
		private static bool mIsConnected = false;
		private static bool mAutoJoinLobby = false;
		private static bool mIsInRoom = false;
		private static int mPlayerTTL = DEFAULT_PLAYER_TTL;
		private static DateTime mConnectTime = DateTime.MinValue;
		private static double mConnectPhotonTime = 0;

		public static event CGNetworkEventHandler OnNetworkEventCall;

		public static bool mIsInLobby { get; private set; }

		public static bool pIsConnected
		{
			get
			{
				return mIsConnected;
			}
		}

		public static bool pIsInRoom
		{
			get
			{
				return mIsInRoom && PhotonNetwork.inRoom;
			}
		}

		public static bool pIsMaster
		{
			get
			{
				return pIsInRoom && PhotonNetwork.isMasterClient;
			}
		}

		/// <summary>
		/// Actor id of the room's master client, -1 outside a room.
		/// </summary>
		public static int pMasterID
		{
			get
			{
				return pIsMaster ? PhotonNetwork.player.ID : -1;
			}
		}

		/// <summary>
		/// How long (ms) a player who drops out keeps a seat in the current room.
		/// </summary>
		public static int pPlayerTTL
		{
			get
			{
				return mPlayerTTL;
			}
		}

		/// <summary>
		/// UTC time on the network's clock, the same for every player in the room.
		/// </summary>
		public static DateTime pRoomTime
		{
			get
			{
				if (!mIsConnected)
				{
					return DateTime.UtcNow;
				}
				return mConnectTime.AddSeconds(PhotonNetwork.time - mConnectPhotonTime);
			}
		}

		/// <summary>
		/// Connects (once) and adds inHandler to the listeners; with inAutoJoinLobby the lobby is
		/// joined after connecting and again after leaving a room. A listener added while connected
		/// is told ConnectedToServer on its own.
		/// </summary>
		public static void Init(bool inAutoJoinLobby, CGNetworkEventHandler inHandler)
		{
			mAutoJoinLobby = inAutoJoinLobby;
			if (inHandler != null)
			{
				OnNetworkEventCall -= inHandler;
				OnNetworkEventCall += inHandler;
			}
			if (mIsConnected)
			{
				if (inHandler != null)
				{
					Post(() => Tell(inHandler, CGNetworkEventCode.ConnectedToServer));
				}
				if (inAutoJoinLobby && !mIsInLobby && !mIsInRoom)
				{
					JoinLobby();
				}
				return;
			}
			if (mIsConnecting)
			{
				return;
			}
			mIsConnecting = true;
			Post(() =>
			{
				mIsConnecting = false;
				mIsConnected = true;
				mConnectTime = DateTime.UtcNow;
				mConnectPhotonTime = PhotonNetwork.time;
				UniversalLog("Connected (offline)", CGDebug.Mask.Networking, "CGMultiplayerManager");
				Raise(CGNetworkEventCode.ConnectedToServer);
				if (mAutoJoinLobby && !mIsInLobby && !mIsInRoom)
				{
					EnterLobby();
				}
			});
		}

		public static void DeInit(CGNetworkEventHandler inHandler)
		{
			if (inHandler != null)
			{
				OnNetworkEventCall -= inHandler;
			}
		}

		public static void JoinLobby()
		{
			if (!mIsConnected || mIsInRoom)
			{
				CGDebug.LogWarning("CGMultiplayerManager : JoinLobby needs a connection and no room.", CGDebug.Mask.Networking);
				return;
			}
			Post(() =>
			{
				if (mIsConnected && !mIsInRoom)
				{
					EnterLobby();
				}
			});
		}

		/// <summary>
		/// Joins an open room whose properties match inProperties or creates one with them.
		/// </summary>
		public static void JoinOrCreateRoom(Dictionary<string, object> inProperties, int inMaxPlayers, bool inIsVisible, bool inIsOpen)
		{
			OpenRoom(null, inProperties, inMaxPlayers, inIsVisible, inIsOpen, DEFAULT_PLAYER_TTL);
		}

		/// <summary>
		/// Creates a hidden room by name for the expected players; inPlayerTTL in ms (-1: seats kept).
		/// </summary>
		public static void CreatePrivateRoom(string inRoomName, Dictionary<string, object> inProperties, string[] inExpectedUserIds, int inPlayerTTL)
		{
			int maxPlayers = (inExpectedUserIds != null) ? inExpectedUserIds.Length + 1 : 0;
			OpenRoom(inRoomName, inProperties, maxPlayers, false, true, inPlayerTTL);
		}

		/// <summary>
		/// Joins a room another player created by name; JoinRoomFailed when there is no such open room.
		/// </summary>
		public static void JoinPrivateRoom(string inRoomName)
		{
			Post(() =>
			{
				if (!mIsConnected || mIsInRoom || !Enter(() => PhotonNetwork.JoinRoom(inRoomName)))
				{
					Raise(CGNetworkEventCode.JoinRoomFailed, ERROR_GAME_DOES_NOT_EXIST, "Game does not exist: " + inRoomName);
					return;
				}
				EnteredRoom(inRoomName, DEFAULT_PLAYER_TTL, false);
			});
		}

		public static void LeaveRoom()
		{
			if (!mIsInRoom)
			{
				return;
			}
			mIsInRoom = false;
			PhotonNetwork.LeaveRoom();
			Post(() =>
			{
				Raise(CGNetworkEventCode.LeftRoom);
				if (mAutoJoinLobby && mIsConnected && !mIsInRoom && !mIsInLobby)
				{
					EnterLobby();
				}
			});
		}

		/// <summary>
		/// The master closes the room: nobody else can join or find it.
		/// </summary>
		public static void CloseRoom()
		{
			if (pIsMaster)
			{
				PhotonNetwork.room.IsOpen = false;
				PhotonNetwork.room.IsVisible = false;
			}
		}

		public static T GetRoomProperty<T>(string inKey, T inDefault)
		{
			if (!pIsInRoom)
			{
				return inDefault;
			}
			object value = PhotonNetwork.room.CustomProperties[inKey];
			if (value == null)
			{
				return inDefault;
			}
			if (value is T)
			{
				return (T)value;
			}
			try
			{
				return (T)Convert.ChangeType(value, typeof(T));
			}
			catch (Exception)
			{
				return inDefault;
			}
		}

		/// <summary>
		/// Sets a room property for every player in the room (a null value removes it).
		/// </summary>
		public static void SetRoomProperty(string inKey, object inValue)
		{
			if (!pIsInRoom)
			{
				CGDebug.LogWarning("CGMultiplayerManager : not in a room, " + inKey + " not set.", CGDebug.Mask.Networking);
				return;
			}
			ExitGames.Client.Photon.Hashtable change = new ExitGames.Client.Photon.Hashtable();
			change[inKey] = inValue;
			PhotonNetwork.room.SetCustomProperties(change);
		}

		/// <summary>
		/// Asks Photon which of the friends (buddy codes) are online; its answer comes to the
		/// scene's OnUpdatedFriendList.
		/// </summary>
		public static void FetchFriendsStatus(string[] inFriendIDs)
		{
			UniversalLog("Friends status asked for " + (inFriendIDs != null ? inFriendIDs.Length : 0) + " friends: " + PhotonNetwork.FindFriends(inFriendIDs), CGDebug.Mask.Friends, "CGMultiplayerManager");
		}

		// No retry pop-up follows a lost connection here, so there is nothing to allow or stop.
		public static void AllowRetryConnectionPopUp(bool inAllow)
		{
		}

		public static void UniversalLog(string inMessage, CGDebug.Mask inMask = CGDebug.Mask.Networking, string inPrefix = "CGMultiplayerManager")
		{
			CGDebug.Log(pRoomTime.ToString("HH:mm:ss.fff") + " [" + inPrefix + "]" + (pIsMaster ? "[M] " : " ") + inMessage, inMask);
		}

		/// <summary>
		/// Logs only on the master client.
		/// </summary>
		public static void MasterLog(string inMessage, string inPrefix = "CGMultiplayerManager")
		{
			if (pIsMaster)
			{
				UniversalLog(inMessage, CGDebug.Mask.Networking, inPrefix);
			}
		}

		/// <summary>
		/// inRoomName null: an open room with the properties is joined, else one is made.
		/// </summary>
		private static void OpenRoom(string inRoomName, Dictionary<string, object> inProperties, int inMaxPlayers, bool inIsVisible, bool inIsOpen, int inPlayerTTL)
		{
			if (!mIsConnected || mIsInRoom)
			{
				Post(() => Raise(CGNetworkEventCode.JoinRoomFailed, ERROR_OPERATION_NOT_ALLOWED, mIsInRoom ? "Already in a room." : "Not connected."));
				return;
			}
			PostAfterRoundTrip(() =>
			{
				if (!mIsConnected || mIsInRoom)
				{
					Raise(CGNetworkEventCode.JoinRoomFailed, ERROR_OPERATION_NOT_ALLOWED, "Not connected.");
					return;
				}
				ExitGames.Client.Photon.Hashtable properties = new ExitGames.Client.Photon.Hashtable();
				if (inProperties != null)
				{
					foreach (KeyValuePair<string, object> pair in inProperties)
					{
						properties[pair.Key] = pair.Value;
					}
				}
				if (inRoomName == null && Enter(() => PhotonNetwork.JoinRandomRoom(properties, (byte)inMaxPlayers)))
				{
					EnteredRoom(PhotonNetwork.room.Name, inPlayerTTL, false);
					return;
				}
				string name = inRoomName ?? Guid.NewGuid().ToString("N");
				RoomOptions options = new RoomOptions() { IsVisible = inIsVisible, IsOpen = inIsOpen, MaxPlayers = (byte)inMaxPlayers, PlayerTtl = inPlayerTTL, CustomRoomProperties = properties };
				if (!Enter(() => PhotonNetwork.CreateRoom(name, options, TypedLobby.Default)))
				{
					Raise(CGNetworkEventCode.JoinRoomFailed, ERROR_OPERATION_NOT_ALLOWED, "Game exists: " + name);
					return;
				}
				EnteredRoom(name, inPlayerTTL, true);
			});
		}

		/// <summary>
		/// The player counts as in the room while Photon tells the scene it joined.
		/// </summary>
		private static bool Enter(Func<bool> inPhotonCall)
		{
			mIsInRoom = true;
			if (inPhotonCall())
			{
				return true;
			}
			mIsInRoom = false;
			return false;
		}

		private static void EnteredRoom(string inRoomName, int inPlayerTTL, bool inCreated)
		{
			bool wasInLobby = mIsInLobby;
			mIsInLobby = false;
			mPlayerTTL = inPlayerTTL;
			if (wasInLobby)
			{
				Raise(CGNetworkEventCode.LeftLobby);
			}
			if (inCreated)
			{
				Raise(CGNetworkEventCode.CreatedRoom, inRoomName);
			}
			Raise(CGNetworkEventCode.JoinedRoom, inRoomName);
		}

		private static void EnterLobby()
		{
			mIsInLobby = true;
			Raise(CGNetworkEventCode.JoinedLobby);
			foreach (Photon.PunBehaviour behaviour in FindObjectsOfType<Photon.PunBehaviour>())
			{
				behaviour.OnJoinedLobby();
			}
		}

		private static void Raise(CGNetworkEventCode inEventCode, params object[] inEventObjects)
		{
			CGNetworkEventHandler handlers = OnNetworkEventCall;
			if (handlers == null)
			{
				return;
			}
			foreach (Delegate handler in handlers.GetInvocationList())
			{
				Tell((CGNetworkEventHandler)handler, inEventCode, inEventObjects);
			}
		}

		private static void Tell(CGNetworkEventHandler inHandler, CGNetworkEventCode inEventCode, params object[] inEventObjects)
		{
			try
			{
				inHandler(inEventCode, inEventObjects);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// A room request goes to the server and back (ROOM_ROUND_TRIP seconds) before it is answered.
		/// </summary>
		private static void PostAfterRoundTrip(Action inAction)
		{
			Post(() => mInstance.StartCoroutine(RunAfter(ROOM_ROUND_TRIP, inAction)));
		}

		private static System.Collections.IEnumerator RunAfter(float inSeconds, Action inAction)
		{
			yield return new WaitForSeconds(inSeconds);
			inAction();
		}

		private static void Post(Action inAction)
		{
			mPending.Enqueue(inAction);
			if (mInstance == null)
			{
				GameObject runner = new GameObject("CGMultiplayerManager");
				DontDestroyOnLoad(runner);
				mInstance = runner.AddComponent<CGMultiplayerManager>();
			}
		}

		private void Update()
		{
			for (int count = mPending.Count; count > 0 && mPending.Count > 0; count--)
			{
				mPending.Dequeue()();
			}
		}

		/// <summary>
		/// The runner holds the connection: when it goes (engine reset, quit) the state starts over.
		/// </summary>
		private void OnDestroy()
		{
			if (mInstance != this)
			{
				return;
			}
			mInstance = null;
			mPending.Clear();
			PhotonNetwork.LeaveRoom();
			mIsConnecting = false;
			mIsConnected = false;
			mIsInLobby = false;
			mIsInRoom = false;
			mPlayerTTL = DEFAULT_PLAYER_TTL;
			OnNetworkEventCall = null;
		}
	}
}
