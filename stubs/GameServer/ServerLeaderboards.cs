// Stand-in for the game's web server: global and zoned leaderboards answered as LBEntry JSON lists, the all-time league kept from the weekly league's scores; level leaderboards from the players' saved career progress.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public sealed partial class Server
	{
		private sealed class Entry
		{
			public string Member;
			public long Score;
			public long Order;
			public string Name = string.Empty;
			public string Country = string.Empty;
			public string PicUrl = string.Empty;
			public int Goals;
			public int Levels;
		}

		/// <summary>Board key is the leaderboard name, or name + "@" + zone for a zoned board.</summary>
		private readonly Dictionary<string, Dictionary<string, Entry>> mBoards = new Dictionary<string, Dictionary<string, Entry>>();
		private readonly Dictionary<string, List<Entry>> mLastWeek = new Dictionary<string, List<Entry>>();
		private readonly Dictionary<string, HashSet<string>> mBlackLists = new Dictionary<string, HashSet<string>>();
		private long mNextOrder = 1;

		/// <summary>The weekly league (a zoned board of running totals) and the all-time league that adds up what each week gains.</summary>
		private const string WeeklyLeague = "league_weekly";
		private const string AllTimeLeague = "league_alltime";

		/// <summary>How many winners of the previous period "lastWeek" answers.</summary>
		public int LastWeekWinnerCount { get; set; } = 3;

		/// <summary>
		/// The encoding of the zoned boards' answers, the one the client's Utilities.DecryptAndDecode reverses:
		/// AES-CBC (PKCS7) with the key SHA-256 of the shared passphrase and the IV the first 16 bytes of
		/// SHA-256 of that key, then base64.
		/// </summary>
		private const string EncodingPassphrase = "SoccerHeroes.SaveData.v1";

		internal static string Encode(string text)
		{
			using (SHA256 sha = SHA256.Create())
			using (Aes aes = Aes.Create())
			{
				byte[] key = sha.ComputeHash(Encoding.UTF8.GetBytes(EncodingPassphrase));
				byte[] iv = new byte[16];
				Array.Copy(sha.ComputeHash(key), iv, 16);
				aes.Key = key;
				aes.IV = iv;
				aes.Mode = CipherMode.CBC;
				aes.Padding = PaddingMode.PKCS7;
				using (ICryptoTransform encryptor = aes.CreateEncryptor())
				{
					byte[] plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
					return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
				}
			}
		}

		private static string BoardKey(string lb, string zone)
		{
			return string.IsNullOrEmpty(zone) ? lb : lb + "@" + zone;
		}

		private List<Entry> Sorted(string key)
		{
			Dictionary<string, Entry> board;
			List<Entry> list = mBoards.TryGetValue(key, out board) ? new List<Entry>(board.Values) : new List<Entry>();
			list.Sort((a, b) => a.Score != b.Score ? b.Score.CompareTo(a.Score) : a.Order.CompareTo(b.Order));
			return list;
		}

		private static JObject ToLBEntry(Entry e, int rank)
		{
			JObject data = new JObject();
			data["picUrl"] = e.PicUrl;
			data["name"] = e.Name;
			data["country"] = e.Country;
			data["goals"] = e.Goals;
			data["levels"] = e.Levels;
			JObject o = new JObject();
			o["score"] = e.Score;
			o["rank"] = rank;
			o["member"] = e.Member;
			o["member_data"] = data;
			return o;
		}

		private static string ToJson(List<Entry> sorted, int from, int count)
		{
			JArray list = new JArray();
			for (int i = Math.Max(0, from); i < sorted.Count && i < from + count; i++)
			{
				list.Add(ToLBEntry(sorted[i], i + 1));
			}
			return list.ToString(Formatting.None);
		}

		private bool IsBlackListed(string lb, string member)
		{
			HashSet<string> list;
			return mBlackLists.TryGetValue(lb, out list) && list.Contains(member);
		}

		private string Leaderboard(Request r, ref int status)
		{
			string lb = r.Get("lb");
			string zone = r.Get("zone");
			string key = BoardKey(lb, zone);
			string member = r.Get("member", r.UUID);
			if (string.IsNullOrEmpty(member))
			{
				member = r.UUID;
			}
			switch (r.Get("action"))
			{
			case "post": return Post(r, lb, key, member);
			case "leaders":
				{
					int size = Math.Max(1, r.GetInt("pageSize", 100));
					int page = Math.Max(1, r.GetInt("page", 1));
					return ToJson(Sorted(key), (page - 1) * size, size);
				}
			case "rank":
				{
					int index = Sorted(key).FindIndex(e => e.Member == member);
					return index < 0 ? "-1" : (index + 1).ToString();
				}
			case "nearby":
				{
					List<Entry> sorted = Sorted(key);
					int index = Math.Max(0, sorted.FindIndex(e => e.Member == member));
					int around = Math.Max(1, r.GetInt("count", 5));
					return ToJson(sorted, index - around, around * 2 + 1);
				}
			case "friends": return Friends(key, r.UUID);
			case "remove":
				{
					Dictionary<string, Entry> board;
					return (mBoards.TryGetValue(key, out board) && board.Remove(member)) ? "true" : "false";
				}
			case "delete": return mBoards.Remove(key) ? "true" : "false";
			case "blacklistAdd":
				{
					HashSet<string> list;
					if (!mBlackLists.TryGetValue(lb, out list))
					{
						list = new HashSet<string>();
						mBlackLists[lb] = list;
					}
					list.Add(member);
					foreach (KeyValuePair<string, Dictionary<string, Entry>> board in mBoards)
					{
						if (board.Key == lb || board.Key.StartsWith(lb + "@", StringComparison.Ordinal))
						{
							board.Value.Remove(member);
						}
					}
					return "true";
				}
			case "blacklistRemove":
				{
					HashSet<string> list;
					return (mBlackLists.TryGetValue(lb, out list) && list.Remove(member)) ? "true" : "false";
				}
			case "lastWeek":
				{
					List<Entry> winners;
					if (!mLastWeek.TryGetValue(key, out winners))
					{
						winners = new List<Entry>();
					}
					return ToJson(winners, 0, LastWeekWinnerCount);
				}
			case "resetZoned": return ResetZoned();
			case "isBanned":
				foreach (HashSet<string> list in mBlackLists.Values)
				{
					if (list.Contains(r.UUID))
					{
						return "true";
					}
				}
				return "false";
			default:
				status = 400;
				return "Unknown leaderboard action: " + r.Get("action");
			}
		}

		/// <summary>mode "max" keeps the better score; anything else ("set") overwrites.</summary>
		private string Post(Request r, string lb, string key, string member)
		{
			if (string.IsNullOrEmpty(lb) || string.IsNullOrEmpty(member))
			{
				return "false";
			}
			if (IsBlackListed(lb, member))
			{
				return "false";
			}
			Dictionary<string, Entry> board;
			if (!mBoards.TryGetValue(key, out board))
			{
				board = new Dictionary<string, Entry>();
				mBoards[key] = board;
			}
			long score = r.GetLong("score", 0);
			long before = board.ContainsKey(member) ? board[member].Score : 0;
			Entry entry;
			bool taken = true;
			if (!board.TryGetValue(member, out entry))
			{
				entry = new Entry();
				entry.Member = member;
				entry.Score = score;
				entry.Order = mNextOrder++;
				board[member] = entry;
			}
			else if (r.Get("mode") != "max" || score > entry.Score)
			{
				if (score != entry.Score)
				{
					entry.Order = mNextOrder++;
				}
				entry.Score = score;
			}
			else
			{
				taken = false;
			}
			entry.Name = r.Get("name", entry.Name);
			entry.Country = r.Get("country", entry.Country);
			entry.PicUrl = r.Get("picUrl", entry.PicUrl);
			if (taken)
			{
				entry.Goals = r.GetInt("goals", entry.Goals);
				entry.Levels = r.GetInt("levels", entry.Levels);
			}
			if (lb == WeeklyLeague && key != lb && entry.Score > before)
			{
				Request gain = new Request();
				gain.Fields["score"] = (AllTimeScore(member) + entry.Score - before).ToString();
				gain.Fields["name"] = entry.Name;
				gain.Fields["country"] = entry.Country;
				gain.Fields["picUrl"] = entry.PicUrl;
				Post(gain, AllTimeLeague, AllTimeLeague, member);
			}
			return "true";
		}

		private long AllTimeScore(string member)
		{
			Dictionary<string, Entry> board;
			Entry entry;
			return mBoards.TryGetValue(AllTimeLeague, out board) && board.TryGetValue(member, out entry) ? entry.Score : 0;
		}

		/// <summary>The player and the player's buddies on the board, with their board ranks.</summary>
		private string Friends(string key, string uuid)
		{
			HashSet<string> buddies = BuddiesOf(uuid);
			List<Entry> sorted = Sorted(key);
			JArray list = new JArray();
			for (int i = 0; i < sorted.Count; i++)
			{
				if (sorted[i].Member == uuid || buddies.Contains(sorted[i].Member))
				{
					list.Add(ToLBEntry(sorted[i], i + 1));
				}
			}
			return list.ToString(Formatting.None);
		}

		/// <summary>Every zoned board is closed: its order is kept as last week's result and it starts empty.</summary>
		private string ResetZoned()
		{
			foreach (string key in new List<string>(mBoards.Keys))
			{
				if (key.Contains("@"))
				{
					mLastWeek[key] = Sorted(key);
					mBoards[key].Clear();
				}
			}
			return "true";
		}

		/// <summary>
		/// data = JSON array of player ids (uuid or Facebook id). Answers {id: [LBMatchInfo...]} for the
		/// known ones: the level results (CareerProgress) of the save data each player posted, by level
		/// index, as LeaderboardManager reads them (its last entry is the player's furthest level).
		/// </summary>
		private string LevelLeaderboard(Request r)
		{
			JObject answer = new JObject();
			foreach (string id in ReadStrings(r.Data(0)))
			{
				string uuid = FindPlayer(id);
				JObject data = uuid == null ? null : UserObject(uuid);
				if (data == null || answer[id] != null)
				{
					continue;
				}
				List<JObject> levels = new List<JObject>();
				JArray progress = data["CareerProgress"] as JArray;
				if (progress != null)
				{
					foreach (JToken match in progress)
					{
						JObject level = new JObject();
						level["highScore"] = Number(match["highScore"]);
						level["matchBalls"] = match["matchBalls"] is JArray ? match["matchBalls"] : new JArray();
						level["matchID"] = Number(match["matchID"]);
						level["stageID"] = Number(match["stageID"]);
						level["index"] = Number(match["index"]);
						levels.Add(level);
					}
				}
				levels.Sort((a, b) => ((long)a["index"]).CompareTo((long)b["index"]));
				answer[id] = new JArray(levels.ToArray());
			}
			return answer.ToString(Formatting.None);
		}

		private static long Number(JToken token)
		{
			return (token != null && (token.Type == JTokenType.Integer || token.Type == JTokenType.Float)) ? (long)token : 0;
		}
	}
}
