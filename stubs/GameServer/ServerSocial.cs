// Stand-in for the game's web server: player profiles, buddies, gifts and challenges kept from what was posted; messages from the admin file.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public sealed partial class Server
	{
		private readonly Dictionary<string, HashSet<string>> mBuddies = new Dictionary<string, HashSet<string>>();
		private readonly Dictionary<string, List<string>> mBuddyRequests = new Dictionary<string, List<string>>();
		private readonly List<JObject> mGifts = new List<JObject>();
		private readonly List<JObject> mChallenges = new List<JObject>();
		private HashSet<string> BuddiesOf(string uuid)
		{
			HashSet<string> set;
			if (!mBuddies.TryGetValue(uuid ?? string.Empty, out set))
			{
				set = new HashSet<string>();
				mBuddies[uuid ?? string.Empty] = set;
			}
			return set;
		}

		private static string ReadField(JObject o, params string[] names)
		{
			foreach (string name in names)
			{
				JToken token = o.GetValue(name, StringComparison.OrdinalIgnoreCase);
				if (token != null && token.Type != JTokenType.Null && token.Type != JTokenType.Object && token.Type != JTokenType.Array)
				{
					return (string)token;
				}
			}
			return string.Empty;
		}

		private JObject UserObject(string uuid)
		{
			string json;
			if (mUserData.TryGetValue(uuid, out json))
			{
				try
				{
					return JObject.Parse(json);
				}
				catch (JsonException)
				{
				}
			}
			return null;
		}

		/// <summary>A player as CGPlayerInfo JSON, read from the player's save data.</summary>
		private JObject Profile(string uuid)
		{
			JObject data = UserObject(uuid) ?? new JObject();
			JObject p = new JObject();
			int medals;
			int.TryParse(ReadField(data, "CurrentMedals", "_CurrentMedals"), out medals);
			string country = ReadField(data, "Country", "_Country");
			p["_Name"] = ReadField(data, "PlayerName", "Name", "_Name");
			p["_UUID"] = uuid;
			p["_BuddyCode"] = ReadField(data, "BuddyCode", "_BuddyCode");
			p["_OneSignalID"] = ReadField(data, "OneSignalID", "_OneSignalID");
			p["_Country"] = string.IsNullOrEmpty(country) ? "NoCountry" : country;
			p["_CurrentMedals"] = medals;
			int won;
			int.TryParse(ReadField(data, "TotalTournamentsWon", "_TotalTournamentsWon"), out won);
			p["_TotalTournamentsWon"] = won;
			p["_UseAvatarPic"] = ReadField(data, "UseAvatarPic", "_UseAvatarPic").Equals("true", StringComparison.OrdinalIgnoreCase);
			p["_IsGuest"] = string.IsNullOrEmpty(ReadField(data, "FBID", "_FBID"));
			DateTime seen;
			p["_LastCheckinTime"] = mLastSeen.TryGetValue(uuid, out seen) ? seen : DateTime.MinValue;
			return p;
		}

		private static string ToJson(IEnumerable<JObject> items)
		{
			JArray list = new JArray();
			foreach (JObject item in items)
			{
				list.Add(item);
			}
			return list.ToString(Formatting.None);
		}

		/// <summary>The uuid of a player named by uuid, buddy code (in any case: the client lowers typed codes) or Facebook id; null when unknown.</summary>
		private string FindPlayer(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return null;
			}
			if (mUserData.ContainsKey(id))
			{
				return id;
			}
			foreach (string uuid in mUserData.Keys)
			{
				JObject data = UserObject(uuid);
				if (data != null && (string.Equals(ReadField(data, "BuddyCode", "_BuddyCode"), id, StringComparison.OrdinalIgnoreCase) || ReadField(data, "FBID", "_FBID") == id))
				{
					return uuid;
				}
			}
			return null;
		}

		/// <summary>data = buddy code (or uuid) of the player asked; 404 when no player has it.</summary>
		private string SendBuddyRequest(Request r)
		{
			string target = FindPlayer(r.Data(0));
			if (target == null || target == r.UUID)
			{
				throw new KeyNotFoundException("Unknown buddy code: " + r.Data(0));
			}
			List<string> pending = ListFor(mBuddyRequests, target);
			if (!pending.Contains(r.UUID) && !BuddiesOf(target).Contains(r.UUID))
			{
				pending.Add(r.UUID);
			}
			return "true";
		}

		private string GetBuddyRequests(Request r)
		{
			List<JObject> list = new List<JObject>();
			foreach (string from in ListFor(mBuddyRequests, r.UUID))
			{
				list.Add(Profile(from));
			}
			// The client reads a plain "false" as no requests (CGNotificationManager).
			return list.Count > 0 ? ToJson(list) : "false";
		}

		/// <summary>data = uuid(s) or buddy code(s) of the requesters, one or a JSON array.</summary>
		private string AnswerBuddyRequest(Request r, bool accept)
		{
			List<string> pending = ListFor(mBuddyRequests, r.UUID);
			bool any = false;
			foreach (string id in ReadStrings(r.Data(0)))
			{
				string from = FindPlayer(id) ?? id;
				if (pending.Remove(from))
				{
					any = true;
					if (accept)
					{
						BuddiesOf(r.UUID).Add(from);
						BuddiesOf(from).Add(r.UUID);
					}
				}
			}
			return any ? "true" : "false";
		}

		private string GetBuddies(Request r)
		{
			List<JObject> list = new List<JObject>();
			foreach (string uuid in BuddiesOf(r.UUID))
			{
				list.Add(Profile(uuid));
			}
			return ToJson(list);
		}

		/// <summary>data = JSON array of uuids or Facebook ids: the known ones as profiles.</summary>
		private string GetKnownPlayers(Request r)
		{
			List<JObject> list = new List<JObject>();
			foreach (string id in ReadStrings(r.Data(0)))
			{
				string uuid = FindPlayer(id);
				if (uuid != null && uuid != r.UUID)
				{
					list.Add(Profile(uuid));
				}
			}
			return ToJson(list);
		}

		/// <summary>
		/// data = how many: other players, most recently seen first. data1 = "true" for Facebook players
		/// only, "false" for guests only; data2 = a country to keep only its players (WSBuddySystem).
		/// </summary>
		private string GetRandomPlayers(Request r)
		{
			int count;
			if (!int.TryParse(r.Data(0), out count))
			{
				count = 10;
			}
			string facebookUsers = r.Data(1);
			string country = r.Data(2);
			List<string> others = new List<string>();
			foreach (string uuid in mUserData.Keys)
			{
				if (uuid != r.UUID)
				{
					others.Add(uuid);
				}
			}
			others.Sort((a, b) => LastSeen(b).CompareTo(LastSeen(a)));
			List<JObject> list = new List<JObject>();
			for (int i = 0; i < others.Count && list.Count < count; i++)
			{
				JObject profile = Profile(others[i]);
				bool guest = (bool)profile["_IsGuest"];
				if ((facebookUsers == "true" && guest) || (facebookUsers == "false" && !guest))
				{
					continue;
				}
				if (!string.IsNullOrEmpty(country) && (string)profile["_Country"] != country)
				{
					continue;
				}
				list.Add(profile);
			}
			return ToJson(list);
		}

		private DateTime LastSeen(string uuid)
		{
			DateTime seen;
			return mLastSeen.TryGetValue(uuid, out seen) ? seen : DateTime.MinValue;
		}

		private static bool HasReceiver(JObject item, string uuid)
		{
			JArray receivers = item["Receivers"] as JArray;
			if (receivers == null)
			{
				return false;
			}
			foreach (JToken receiver in receivers)
			{
				if ((string)receiver == uuid)
				{
					return true;
				}
			}
			return false;
		}

		private static JObject ParseObject(string text)
		{
			try
			{
				return JObject.Parse(text);
			}
			catch (JsonException)
			{
				throw new ArgumentException("Expected a JSON object: " + text);
			}
		}

		/// <summary>data = GiftsData JSON (Receivers, RequestType...); the gift gets an ID when it has none.</summary>
		private string SendGift(Request r)
		{
			JObject gift = ParseObject(r.Data(0));
			if (string.IsNullOrEmpty((string)gift["ID"]))
			{
				gift["ID"] = NewId();
			}
			if (string.IsNullOrEmpty((string)gift["SenderUUID"]))
			{
				gift["SenderUUID"] = r.UUID;
			}
			mGifts.Add(gift);
			return "true";
		}

		private string GetGifts(Request r)
		{
			return ToJson(mGifts.FindAll(g => HasReceiver(g, r.UUID)));
		}

		/// <summary>data = gift IDs or sender uuids, one or a JSON array; the caller stops being a receiver.</summary>
		private string DeleteGifts(Request r)
		{
			List<string> ids = ReadStrings(r.Data(0));
			bool any = false;
			foreach (JObject gift in mGifts)
			{
				if (HasReceiver(gift, r.UUID) && (ids.Contains((string)gift["ID"]) || ids.Contains((string)gift["SenderUUID"])))
				{
					JArray receivers = (JArray)gift["Receivers"];
					for (int i = receivers.Count - 1; i >= 0; i--)
					{
						if ((string)receivers[i] == r.UUID)
						{
							receivers.RemoveAt(i);
						}
					}
					any = true;
				}
			}
			mGifts.RemoveAll(g => ((JArray)g["Receivers"]).Count == 0);
			return any ? "true" : "false";
		}

		/// <summary>data = CGChallengeData JSON; one with a known ChallengeID replaces the stored one.</summary>
		private string SendChallenge(Request r)
		{
			JObject challenge = ParseObject(r.Data(0));
			string id = (string)challenge["ChallengeID"];
			if (string.IsNullOrEmpty(id))
			{
				id = NewId();
				challenge["ChallengeID"] = id;
			}
			if (string.IsNullOrEmpty((string)challenge["ChallengeOwnerUUID"]))
			{
				challenge["ChallengeOwnerUUID"] = r.UUID;
			}
			mChallenges.RemoveAll(c => (string)c["ChallengeID"] == id);
			mChallenges.Add(challenge);
			return "true";
		}

		/// <summary>The challenges sent to the caller (the sender keeps its own copies, PWFModeManager).</summary>
		private string GetChallenges(Request r)
		{
			return ToJson(mChallenges.FindAll(c => HasReceiver(c, r.UUID)));
		}

		/// <summary>
		/// data = challenge ID(s). Only a receiver or the owner removes a challenge, so a reply sent
		/// under the same ID (answered by its receiver, who deletes the original) is never lost,
		/// whichever of the two requests arrives first.
		/// </summary>
		private string DeleteChallenge(Request r)
		{
			List<string> ids = ReadStrings(r.Data(0));
			return mChallenges.RemoveAll(c => ids.Contains((string)c["ChallengeID"])
				&& (HasReceiver(c, r.UUID) || (string)c["ChallengeOwnerUUID"] == r.UUID)) > 0 ? "true" : "false";
		}

		private static bool IsWaiting(JToken challenge)
		{
			JToken state = challenge["State"];
			return state == null || state.Type == JTokenType.Null || (string)state == "0" || (string)state == "Waiting";
		}

		/// <summary>
		/// data = CGChallengeData JSON of a challenge still waiting for its receivers: it is delivered to
		/// them again (stored anew when the server no longer holds it), so they find it in GetChallenge.
		/// "false" when the stored one with that ChallengeID is answered already, which stays as it is.
		/// </summary>
		private string BuzzFriend(Request r)
		{
			JObject challenge = ParseObject(r.Data(0));
			string id = (string)challenge["ChallengeID"];
			if (string.IsNullOrEmpty(id) || !IsWaiting(challenge))
			{
				return "false";
			}
			JObject stored = mChallenges.Find(c => (string)c["ChallengeID"] == id);
			if (stored != null && !IsWaiting(stored))
			{
				return "false";
			}
			mChallenges.Remove(stored);
			mChallenges.Add(challenge);
			return "true";
		}

		/// <summary>
		/// data = the caller's segment, JSON {country, userType, payingStatus, environment} (WSMessaging).
		/// The admin file's messages (SegmentData JSON) for that segment: a message that names one of
		/// these fields with a value other than "All" goes only to callers with that value.
		/// </summary>
		private string GetMessages(Request r)
		{
			JObject segment = IsJsonObject(r.Data(0)) ? JObject.Parse(r.Data(0)) : new JObject();
			JArray list = new JArray();
			foreach (JToken message in AdminList("messages"))
			{
				bool match = true;
				foreach (string field in new string[] { "country", "userType", "payingStatus", "environment" })
				{
					string wanted = (string)message[field];
					if (!string.IsNullOrEmpty(wanted) && wanted != "All" && wanted != (string)segment[field])
					{
						match = false;
					}
				}
				if (match)
				{
					list.Add(message);
				}
			}
			return list.ToString(Formatting.None);
		}
	}
}
