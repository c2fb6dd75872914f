// Stand-in for the game's web server: accounts (guest and Facebook), key-values, geo info, admin awards (from the admin file), reports and presence.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public sealed partial class Server
	{
		private readonly Dictionary<string, string> mUserData = new Dictionary<string, string>();
		private readonly Dictionary<string, Dictionary<string, string>> mKeyValues = new Dictionary<string, Dictionary<string, string>>();
		private readonly Dictionary<string, DateTime> mLastSeen = new Dictionary<string, DateTime>();
		private readonly List<string> mViolationReports = new List<string>();
		private int mNextId = 1;

		/// <summary>Seconds since the last request of a user within which it counts as online.</summary>
		public int OnlineSeconds { get; set; } = 300;

		private string NewId()
		{
			return (mNextId++).ToString();
		}

		private static List<T> ListFor<T>(Dictionary<string, List<T>> table, string uuid)
		{
			List<T> list;
			if (!table.TryGetValue(uuid, out list))
			{
				list = new List<T>();
				table[uuid] = list;
			}
			return list;
		}

		private void Touch(string uuid)
		{
			if (!string.IsNullOrEmpty(uuid))
			{
				mLastSeen[uuid] = DateTime.UtcNow;
			}
		}

		private bool IsOnline(string uuid)
		{
			DateTime seen;
			return mLastSeen.TryGetValue(uuid, out seen) && (DateTime.UtcNow - seen).TotalSeconds <= OnlineSeconds;
		}

		private static bool IsJsonObject(string text)
		{
			if (string.IsNullOrWhiteSpace(text) || !text.TrimStart().StartsWith("{", StringComparison.Ordinal))
			{
				return false;
			}
			try
			{
				JObject.Parse(text);
				return true;
			}
			catch (JsonException)
			{
				return false;
			}
		}

		/// <summary>New account: the posted save data is kept and answered back (the stored one when nothing usable is posted).</summary>
		private string InitGuest(Request r)
		{
			string posted = r.Data(0);
			if (IsJsonObject(posted))
			{
				mUserData[r.UUID] = posted;
				return posted;
			}
			string stored;
			return mUserData.TryGetValue(r.UUID, out stored) ? stored : "{}";
		}

		/// <summary>"true" when the posted data is taken (client is up to date), the stored data when nothing is posted, "false" when neither exists.</summary>
		private string SyncGuest(Request r)
		{
			string posted = r.Data(0);
			if (IsJsonObject(posted))
			{
				mUserData[r.UUID] = posted;
				return "true";
			}
			string stored;
			return mUserData.TryGetValue(r.UUID, out stored) ? stored : "false";
		}

		/// <summary>
		/// FBConnect (token, save) and FBSync (save, token): the account of the Facebook user whose access token it
		/// is, as Facebook tells the server. A user with an account gets its save, so another device's player is
		/// restored; the account's own device keeps the save it posts. A new user's account is the posting player's.
		/// The answered save carries the user's Facebook id and name.
		/// </summary>
		private string FacebookAccount(Request r, string token, string posted)
		{
			Dictionary<string, object> user = Facebook.Unity.FB.UserOfToken(token);
			if (user == null)
			{
				throw new ArgumentException("Not a Facebook access token: " + token);
			}
			string uuid = null;
			foreach (string account in mUserData.Keys)
			{
				JObject data = UserObject(account);
				if (data != null && ReadField(data, "FBID") == (string)user["id"])
				{
					uuid = account;
				}
			}
			JObject save = (uuid != null && uuid != r.UUID) ? UserObject(uuid) : null;
			if (save == null)
			{
				uuid = r.UUID;
				save = IsJsonObject(posted) ? JObject.Parse(posted) : (UserObject(uuid) ?? new JObject());
			}
			save["FBID"] = (string)user["id"];
			save["PlayerName"] = (string)user["name"];
			save["PlayerLastName"] = (string)user["last_name"];
			mUserData[uuid] = save.ToString(Formatting.None);
			return mUserData[uuid];
		}

		private string Startup(Request r)
		{
			JObject o = new JObject();
			o["serverTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			o["uuid"] = r.UUID;
			return o.ToString(Formatting.None);
		}

		private string GetGeoInfo(Request r)
		{
			JObject o = new JObject();
			o["country"] = Country;
			return o.ToString(Formatting.None);
		}

		/// <summary>data = the uuid asked for (own uuid when empty): its save data, or "false".</summary>
		private string GetUserData(Request r)
		{
			string uuid = string.IsNullOrEmpty(r.Data(0)) ? r.UUID : r.Data(0);
			string stored;
			return mUserData.TryGetValue(uuid, out stored) ? stored : "false";
		}

		/// <summary>data = JSON array of friend uuids: answers the ones online.</summary>
		private string ReportOnline(Request r)
		{
			JArray online = new JArray();
			foreach (string uuid in ReadStrings(r.Data(0)))
			{
				if (IsOnline(uuid))
				{
					online.Add(uuid);
				}
			}
			return online.ToString(Formatting.None);
		}

		private string ReportViolation(Request r)
		{
			mViolationReports.Add(r.Data(0));
			return "true";
		}

		/// <summary>The admin file's awards whose "uuid" is the caller's, as ServerAwards JSON.</summary>
		private string GetAdminAwards(Request r)
		{
			JArray list = new JArray();
			foreach (JToken award in AdminList("awards"))
			{
				if ((string)award["uuid"] == r.UUID)
				{
					list.Add(award);
				}
			}
			return list.ToString(Formatting.None);
		}

		/// <summary>data = rewardID: the caller took the award, so it leaves the admin file; 404 when the caller has no such award.</summary>
		private string DeleteAdminAward(Request r)
		{
			JArray awards = AdminList("awards");
			for (int i = 0; i < awards.Count; i++)
			{
				if ((string)awards[i]["uuid"] == r.UUID && (string)awards[i]["rewardID"] == r.Data(0))
				{
					awards.RemoveAt(i);
					SaveAdmin();
					return "true";
				}
			}
			throw new KeyNotFoundException("No award " + r.Data(0) + " for " + r.UUID);
		}

		private Dictionary<string, string> KeyValuesOf(string uuid)
		{
			Dictionary<string, string> table;
			if (!mKeyValues.TryGetValue(uuid, out table))
			{
				table = new Dictionary<string, string>();
				mKeyValues[uuid] = table;
			}
			return table;
		}

		/// <summary>data = key, data1 = value.</summary>
		private string KVPSet(Request r)
		{
			if (string.IsNullOrEmpty(r.Data(0)))
			{
				return "false";
			}
			KeyValuesOf(r.UUID)[r.Data(0)] = r.Data(1);
			return "true";
		}

		/// <summary>Reads a JSON array of strings, a JSON string, or a bare text as one item.</summary>
		private static List<string> ReadStrings(string text)
		{
			List<string> items = new List<string>();
			if (string.IsNullOrWhiteSpace(text))
			{
				return items;
			}
			try
			{
				JToken token = JToken.Parse(text);
				if (token is JArray)
				{
					foreach (JToken item in (JArray)token)
					{
						items.Add((string)item);
					}
				}
				else
				{
					items.Add(token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None));
				}
			}
			catch (JsonException)
			{
				items.Add(text);
			}
			return items;
		}
	}
}
