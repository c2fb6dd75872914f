// Stand-in for the game's web server: what it stores lasts, in a JSON file beside its admin file, read at Start and written when a request changes it.
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public sealed partial class Server
	{
		private string mStoredText;

		private JObject StoreObject()
		{
			JObject o = new JObject();
			o["userData"] = JToken.FromObject(mUserData);
			o["keyValues"] = JToken.FromObject(mKeyValues);
			o["violationReports"] = JToken.FromObject(mViolationReports);
			o["boards"] = JToken.FromObject(mBoards);
			o["lastWeek"] = JToken.FromObject(mLastWeek);
			o["blackLists"] = JToken.FromObject(mBlackLists);
			o["buddies"] = JToken.FromObject(mBuddies);
			o["buddyRequests"] = JToken.FromObject(mBuddyRequests);
			o["gifts"] = JToken.FromObject(mGifts);
			o["challenges"] = JToken.FromObject(mChallenges);
			o["nextId"] = mNextId;
			o["nextOrder"] = mNextOrder;
			return o;
		}

		private void LoadStore()
		{
			if (!File.Exists(mStorePath))
			{
				return;
			}
			JObject o = JObject.Parse(File.ReadAllText(mStorePath));
			lock (mLock)
			{
				JsonSerializer serializer = new JsonSerializer();
				Fill(serializer, o["userData"], mUserData);
				Fill(serializer, o["keyValues"], mKeyValues);
				Fill(serializer, o["violationReports"], mViolationReports);
				Fill(serializer, o["boards"], mBoards);
				Fill(serializer, o["lastWeek"], mLastWeek);
				Fill(serializer, o["blackLists"], mBlackLists);
				Fill(serializer, o["buddies"], mBuddies);
				Fill(serializer, o["buddyRequests"], mBuddyRequests);
				Fill(serializer, o["gifts"], mGifts);
				Fill(serializer, o["challenges"], mChallenges);
				Fill(serializer, o["lastSeen"], mLastSeen);
				mNextId = (int?)o["nextId"] ?? mNextId;
				mNextOrder = (long?)o["nextOrder"] ?? mNextOrder;
				mStoredText = StoreObject().ToString(Formatting.None);
			}
		}

		private static void Fill(JsonSerializer serializer, JToken from, object into)
		{
			if (from != null)
			{
				serializer.Populate(from.CreateReader(), into);
			}
		}

		/// <summary>Writes the store when it differs from what the file holds (when the players were last seen goes along, without a write of its own).</summary>
		private void SaveStore()
		{
			lock (mLock)
			{
				JObject o = StoreObject();
				string text = o.ToString(Formatting.None);
				if (text == mStoredText)
				{
					return;
				}
				mStoredText = text;
				o["lastSeen"] = JToken.FromObject(mLastSeen);
				string written = mStorePath + ".new";
				File.WriteAllText(written, o.ToString(Formatting.Indented), new UTF8Encoding(false));
				File.Move(written, mStorePath, true);
			}
		}
	}
}
