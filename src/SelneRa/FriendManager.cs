/*
 * Keeps the local friend list and each friend's online state. Friends arrive as JSON from the
 * buddy and Facebook web services and are merged by UUID in OnGetAllBuddies. Photon friend-list
 * callbacks then set the online and busy flags, re-sort the list and raise static events. Static
 * methods reach the list through the instance stored in Awake. Friend pictures are cached by UUID,
 * and sent buddy requests are kept in PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;
using JsonFx.Json;
using SelneRa.Facebook;
using System;

namespace SelneRa
{
	public class FriendManager : Photon.PunBehaviour
	{
		/// <summary>
		/// Raised after a Photon update in which any friend's online or in-room state changed, or
		/// on the first update.
		/// </summary>
		public static System.Action OnFriendStatusChangedEvent;
		public static System.Action<List<CGPlayerInfo>> OnlineFriendsEvent;
		private static FriendManager mInstance;
		public static FriendManager pInstance
		{
			get	{ return mInstance; }
		}

		public Action<bool> OnCanShowNotificationStatusChanged;

		private static string mBaseURL;
		private const string REQUEST_SENT = "SentRequests";

		/// <summary>
		/// Forces the first Photon update to apply statuses, because there is no earlier list to
		/// compare against yet.
		/// </summary>
		private bool 						mIsFirstCallback = true;
		/// <summary>
		/// Photon's friend list from the previous callback, used to detect changes by name.
		/// </summary>
		private List<FriendInfo>			mOldFriends = new List<FriendInfo>();

		private List<CGPlayerInfo> 			mFriends = new List<CGPlayerInfo>();
		public List<CGPlayerInfo> 			pFriends
		{
			get { return mFriends; }
		}

		/// <summary>
		/// Avatar textures keyed by UUID; OnGetUserImage adds entries and UnloadFriendPic removes
		/// them.
		/// </summary>
		private Dictionary<string, Texture>	mFriendPics = new Dictionary<string, Texture>();

		public int pOnlineFriends
		{
			get 
			{
				return mFriends.FindAll( e=> (e._IsOnline && !e.pIsBlocked)).Count; 
			}
		}

		private static bool mCanShowNotification = false;
		public static bool pCanShowNotification
		{
			get 
			{
				bool show = mCanShowNotification;
				// A stored ShowFriendNotification of 0 forces false; a missing key reads as 1 and
				// leaves the flag unchanged.
				if(PlayerPrefs.GetInt("ShowFriendNotification", 1) == 0)
					show = false;

				return show;
			}

			set
			{
				mCanShowNotification = value;
				// Listeners get the raw flag, not the PlayerPrefs-adjusted value, and setting it
				// false also calls CGNotificationManager.HideAll.
				if(pInstance.OnCanShowNotificationStatusChanged != null)
					pInstance.OnCanShowNotificationStatusChanged(mCanShowNotification);
				if(!mCanShowNotification)
					CGNotificationManager.HideAll();
			}
		}

		void Awake()
		{
			mInstance = this;
		}

		void Start () 
		{
			LoadGuestFriends();

			// Stays disabled until OnJoinedLobby turns it back on.
			enabled = false;
			WSBuddySystem.OnBuddyRequestSent = OnFriendRequestSent;
		}
		
		private void OnGetAllBuddies(WebServiceEvent inEvent, string inData, object inUserData)
		{
			if(inEvent == WebServiceEvent.COMPLETE)
			{
				CGDebug.Log("OnGetAllBuddies  : "+inData, CGDebug.Mask.Friends);
				// A bare true or false response carries no player array and is ignored.
				if(Utilities.Equals(inData, "false") || Utilities.Equals(inData, "true"))
				{
					return;
				}
				try
				{
					CGPlayerInfo[] allUsers = inData.FromJson<CGPlayerInfo[]>();
					for(int i = 0; i < allUsers.Length; i++)
					{
						// Merges by UUID: unknown players are appended, while known ones only get
						// their medals, check-in time and avatar flag refreshed, keeping their
						// name, buddy code and status.
						CGPlayerInfo info = GetFriendByUUID(allUsers[i]._UUID);
						if(info == null)
						{
							mFriends.Add(allUsers[i]);
						}
						else 
						{
							info._CurrentMedals = allUsers[i]._CurrentMedals;
							info._LastCheckinTime = allUsers[i]._LastCheckinTime;
							info._UseAvatarPic = allUsers[i]._UseAvatarPic;
						}
					}
				}
				catch (Exception e)
				{
					CGDebug.LogException(e);
				}
			}
			else if(inEvent == WebServiceEvent.COMPLETE)
			{
				CGDebug.LogError("Failed to get All buddies");
			}
		}

		public override void OnJoinedLobby ()
		{
			CGDebug.Log("FriendManager: OnJoinedLobby", CGDebug.Mask.Friends);
			base.OnJoinedLobby ();
			enabled = true;
			// Joining the lobby enables the component and asks the notification manager, if one
			// exists, to update the friend list.
			Refresh();
		}

		public void Refresh()
		{
			if(Singleton<CGNotificationManager>.HasInstance())
				Singleton<CGNotificationManager>.Instance.UpdateFriendList();
		}

		public List<string> GetFriendBuddyIds()
		{
			List<string> ids = new List<string>();
			for(int i = 0; i < mFriends.Count; i++)
			{
				ids.Add(mFriends[i]._BuddyCode);
			}
			return ids;
		}

		private List<string> GetFriendUUIDs(bool includeBlockedFriends)
		{
			List<string> ids = new List<string>();
			for(int i = 0; i < mFriends.Count; i++)
			{
				// Blocked friends are skipped unless requested; when logged in to Facebook the
				// game friend IDs are appended, so the list can mix both kinds of ID.
				if(mFriends[i].pIsBlocked && !includeBlockedFriends)
				{
					continue;
				}
				ids.Add(mFriends[i]._UUID);
			}
			if(FacebookManager.pIsLoggedIn)
			{
				ids.AddRange(FacebookManager.Instance.GetGameFriendIDs(false));
			}
			return ids;
		}

		public override void OnUpdatedFriendList()
		{
			CGDebug.Log("Received callback OnUpdatedFriendList", CGDebug.Mask.Friends);
			base.OnUpdatedFriendList();
			var friendList = PhotonNetwork.Friends;

			if(friendList == null)
			{
                CGDebug.LogError("friends is null, Update status wont be checked");
				return;
			}

			// Log friends & compare to last list of friends
			List<CGPlayerInfo> statusUpdated = new List<CGPlayerInfo>();
			List<CGPlayerInfo> onlineFriends = new List<CGPlayerInfo>();
			friendList.ForEach(delegate(FriendInfo info) 
			{
				if(CGDebug.CanLog(CGDebug.Mask.Friends))
				{
					CGDebug.Log(info.ToString(), CGDebug.Mask.Friends);
				}
				// Matches each entry to the previous callback's entry by Photon name; on the first
				// callback mOldFriends is empty, so nothing is marked as changed.
				FriendInfo old = mOldFriends.Find(e=>e.Name == info.Name);
				if(old != null)
				{
					if(old.IsOnline != info.IsOnline || old.IsInRoom != info.IsInRoom)
					{
						// A change in either online or in-room state adds the friend to
						// statusUpdated once, looked up by buddy code or UUID.
						CGPlayerInfo friend = GetFriendByBuddyCode(info.Name);
						if(friend != null && statusUpdated.Find(e=>e._UUID == friend._UUID) == null)
							statusUpdated.Add(friend);
					}
				}

				// Only an online change counts for onlineFriends, so a friend who enters a room
				// while staying online is left out.
				if(old != null && old.IsOnline != info.IsOnline)
				{
					CGPlayerInfo friend = GetFriendByBuddyCode(info.Name);
					if(friend != null && onlineFriends.Find(e=>e._UUID == friend._UUID) == null)
						onlineFriends.Add(friend);
				}
			});

			mOldFriends = new List<FriendInfo>(friendList);
			if(statusUpdated.Count > 0 || mIsFirstCallback)
			{
				mIsFirstCallback = false;
				// Update status
				for(int i = 0; i < friendList.Count; i++)
				{
					// A Photon name may be either the buddy code or the UUID, so both lookups are
					// tried.
					CGPlayerInfo info = mFriends.Find(e=>e._BuddyCode == friendList[i].Name);
					if(info == null)
						info = mFriends.Find(e=>e._UUID == friendList[i].Name);

					if(info != null)
					{
						info._IsOnline = friendList[i].IsOnline;
						info._IsBusy = friendList[i].IsInRoom;
					}
				}
				mFriends.Sort();

				if(mIsFirstCallback || onlineFriends.Count > 0)
				{
					if(OnlineFriendsEvent != null)
						OnlineFriendsEvent(onlineFriends);
				}
				OnFriendStatusUpdated(statusUpdated);
			}
		}

		private void OnFriendStatusUpdated(List<CGPlayerInfo> statusUpdated)
		{
			if(OnFriendStatusChangedEvent != null)
				OnFriendStatusChangedEvent();
		}
		
		// Data
		public static void LoadGuestFriends()
		{
			// Needs mInstance to have been set by Awake; the results arrive later in
			// OnGetAllBuddies.
			WSBuddySystem.GetAllBuddies(mInstance.OnGetAllBuddies, null);
		}
		
		public static void LoadFBFriends(bool success)
		{
			// Unsubscribes first so the handler is never attached twice; if login failed or no
			// game friends are known yet, it subscribes again to retry on the next OnGetFriends.
			FacebookManager.Instance.OnGetFriends -= LoadFBFriends;
			if(success && FacebookManager.pIsLoggedIn)
			{
				if(FacebookManager.Instance.GameFriends.Count > 0)
					WSFacebook.GetFBFriends(mInstance.OnGetAllBuddies, FacebookManager.Instance.GetGameFriendIDs(false).ToJson(), null);
				else
					FacebookManager.Instance.OnGetFriends += LoadFBFriends;
			}
			else
				FacebookManager.Instance.OnGetFriends += LoadFBFriends;
		}

		public static void AddFriend(string UUID, string buddyCode, string playerName)
		{
			if(IsFriendByBuddyCode(buddyCode))
			{
				Debug.LogError("Already a friend");
				return;
			}
			AddFriend(new CGPlayerInfo() {_UUID = UUID, _BuddyCode = buddyCode, _Name = playerName});
		}

		public static void AddFriend(CGPlayerInfo friendInfo)
		{
			// Duplicates are found by buddy code, which also matches a friend whose UUID equals
			// that code.
			if(IsFriendByBuddyCode(friendInfo._BuddyCode))
			{
				Debug.LogError("Already a friend");
				return;
			}
			mInstance.mFriends.Add(friendInfo);
		}

		public static bool IsFriendByBuddyCode(string buddyCode)
		{
			return (GetFriendByBuddyCode(buddyCode) != null);
		}

		public static bool IsFriendByUUID(string uuid)
		{
			return (GetFriendByUUID(uuid) != null);
		}

		public static CGPlayerInfo GetFriendByBuddyCode(string buddyCode)
		{
			if(mInstance == null)
				return null;
			// Matches either field, so a UUID passed as buddyCode also finds the friend.
			return mInstance.mFriends.Find(e=>(e._BuddyCode == buddyCode || e._UUID == buddyCode));
		}

		public static CGPlayerInfo GetFriendByUUID(string uuid)
		{
			if(mInstance == null)
				return null;
			return mInstance.mFriends.Find(e=>e._UUID == uuid);
		}

		public static bool IsBlocked(string uuid)
		{
			return UserData.IsBlocked(uuid);
		}

		public static void Dump()
		{
			foreach(CGPlayerInfo o in mInstance.mFriends)
			{
				Debug.LogError(o.ToString());
			}
		}

		// Friend Pic (Anyone can have)

		public static void LoadFriendPic(string uuid, Action<string,Texture> OnPicLoaded)
		{
			if(string.IsNullOrEmpty(uuid))
			{
				CGDebug.LogWarning("Empty uuid passed to get Pic");
				return;
			}
			// On a cache hit the callback runs at once with the stored texture, and no request is
			// made.
			if(mInstance.mFriendPics.ContainsKey(uuid))
			{
                if(OnPicLoaded != null)
    				OnPicLoaded(uuid, mInstance.mFriendPics[uuid]);
				return;
			}

			// The URL template comes from game config with {X} replaced by the UUID; the request
			// object carries the UUID and callback through to OnGetUserImage.
			string url = GameDataConfig.GetString("cdn_image_url", "https://images.example/UserImages/{X}.png");
			ResourceManager.LoadURL(url.Replace("{X}", uuid), OnGetUserImage, ResourceManager.ResourceType.Texture, new GetImageRequest(uuid, OnPicLoaded), false);
		}

		public static void UnloadFriendPic(string uuid)
		{
			if(mInstance.mFriendPics.ContainsKey(uuid))
			{
				mInstance.mFriendPics[uuid] = null;
				// The resource URL is rebuilt by formatting mBaseURL, which is set on the first
				// completed load, with the UUID.
				ResourceManager.Unload(string.Format(mBaseURL, uuid), false, true);
				mInstance.mFriendPics.Remove(uuid);
			}
		}

		public static void OnFriendRequestSent(string buddyCode)
		{
			// Each code is appended with a colon after it; e.g. sending to A and then B stores
			// "A:B:".
			if(PlayerPrefs.HasKey(REQUEST_SENT))
			{
				PlayerPrefs.SetString(REQUEST_SENT, 
				                     PlayerPrefs.GetString(REQUEST_SENT) + buddyCode +":");
			}
			else
			{
				PlayerPrefs.SetString(REQUEST_SENT, 
				                     buddyCode +":");
			}
			PlayerPrefs.Save();
		}

		public static void RemoveFromSentRequests(string buddyCode)
		{
			string contents =PlayerPrefs.GetString(REQUEST_SENT);
			// Removes every occurrence of the code followed by its colon.
			contents = contents.Replace(buddyCode +":", string.Empty);
			PlayerPrefs.SetString(REQUEST_SENT, contents);
			PlayerPrefs.Save();
		}

		public static string[] GetBuddyRequestsSent()
		{
			if(PlayerPrefs.HasKey(REQUEST_SENT))
			{
				// Each code ends with a colon, so the split leaves a trailing empty entry: "A:B:"
				// gives A, B and an empty string. Returns null if nothing was ever stored.
				string[] requests = PlayerPrefs.GetString(REQUEST_SENT).Split(':');
				return requests;
			}
			return null;
		}
	
		private static void OnGetUserImage(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
		{	
			if(inEvent == ResourceEvent.PROGRESS)
				return;
			GetImageRequest req = (GetImageRequest) inUserData;

			if(inEvent == ResourceEvent.COMPLETE)
			{
				try
				{
					// The first completed load turns its URL into a format template by replacing
					// the UUID with {0}, for later use by UnloadFriendPic.
					if(string.IsNullOrEmpty(mBaseURL))
						mBaseURL = inURL.Replace(req._UUID, "{0}");
					Texture2D texture = null;
					if(mInstance.mFriendPics.ContainsKey(req._UUID) == false)
					{
						texture = inObject as Texture2D;
						if(texture != null)
						{
							texture.name = "Avatar-"+req._UUID+".png";
							mInstance.mFriendPics.Add(req._UUID, texture);
						}
					}
					SendEvent(req, texture);
				}
				catch (Exception e)
				{
					CGDebug.LogException(e);
				}
			}
			else if(inEvent == ResourceEvent.ERROR)
			{
				CGDebug.LogError("OnGetUserImage call failed : "+inEvent+" "+inURL);
				// The callback still runs on error, with a null texture, so callers are not left
				// waiting.
				SendEvent(req, null);
			}
		}

		private static void SendEvent(GetImageRequest req, Texture texture)
		{
			if(req == null) 
				return;
			if(req._Event == null) return;
			// Each subscribed delegate is called separately, skipping any whose target's string
			// form is "null".
			Delegate[] list = req._Event.GetInvocationList();
			foreach(Delegate del in list)
			{
				if(del.Target.ToString() != "null")
				{
					Action<string, Texture> inEvent = del as Action<string, Texture>;
					inEvent(req._UUID, texture);
				}
			}
		}

		private void ReportOnline()
		{
			// Sends the non-blocked friend UUIDs plus any Facebook game friend IDs as JSON; the
			// reply is only logged.
			WebService.ReportOnline(OnReportOnline, GetFriendUUIDs(false).ToJson(), null);
		}

		private void OnReportOnline(WebServiceEvent inEvent, string inData, object inUserData)
		{
			CGDebug.Log(inEvent+" "+inData, CGDebug.Mask.Friends);
		}

		public List<string> GetGameFriendIDs(bool addSelf = false)
		{
			// Unlike GetFriendUUIDs, this includes blocked friends and no Facebook IDs; addSelf
			// appends the local player's ID.
			List<string> list = new List<string>();
			foreach(CGPlayerInfo player in mFriends)
			{
				list.Add(player._UUID);
			}
			if(addSelf)
				list.Add(UserData.GetPlayerID());
			return list;
		}

		void OnApplicationFocus(bool focus)
		{
			// Regaining focus reloads guest and Facebook friends and reports online; losing focus
			// does nothing.
			if(focus) 
			{
				LoadGuestFriends();
				LoadFBFriends(true);
				ReportOnline();
			}
		}
	}
}
