// Stand-in for the game's web server: a plain HTTP server on 127.0.0.1 answering the ProductConfig endpoints the game calls, one request at a time in the order they arrive; its admin side is a JSON file read at Start, and what it stores is kept in a file beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>
	/// Routes by the last path segment, which is the ProductConfig endpoint name (case-insensitive).
	/// A request carries the form fields "uuid", "data", "data1", "data2"... (WebRequest.AddUUID/AddData)
	/// and named fields such as "action", "lb", "zone" (WSLeague); a body that is not a form is "data".
	/// The admin side (achievement config, messages, admin awards) is the admin file: a JSON object
	/// with the arrays "achievementConfig", "messages" and "awards", read at Start. What the server stores
	/// (accounts, key-values, boards, buddies, gifts, challenges) is kept in the store file beside it
	/// (admin.json: admin.store.json), read at Start and written when a request changes it.
	/// </summary>
	public sealed partial class Server : IDisposable
	{
		/// <summary>Environment variable naming another admin file than the shipped one.</summary>
		public const string AdminVariable = "SOCCERGAME_ADMIN";

		private readonly object mLock = new object();
		private readonly HttpListener mListener = new HttpListener();
		private readonly int mPort;
		private readonly string mAdminPath;
		private readonly string mStorePath;
		private Task mLoop;
		private JObject mAdmin = new JObject();
		private bool mRunning = false;

		/// <summary>Port 0 picks a free port. The admin file is the one SOCCERGAME_ADMIN names, else the shipped one.</summary>
		public Server(int port) : this(port, null)
		{
		}

		/// <summary>adminPath null: the file SOCCERGAME_ADMIN names, else GameServer/admin.json next to this assembly.</summary>
		public Server(int port, string adminPath)
		{
			mPort = (port == 0) ? FindFreePort() : port;
			mListener.Prefixes.Add("http://127.0.0.1:" + mPort + "/");
			if (string.IsNullOrEmpty(adminPath))
			{
				adminPath = Environment.GetEnvironmentVariable(AdminVariable);
			}
			if (string.IsNullOrEmpty(adminPath))
			{
				adminPath = Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "GameServer", "admin.json");
			}
			mAdminPath = Path.GetFullPath(adminPath);
			mStorePath = Path.Combine(Path.GetDirectoryName(mAdminPath), Path.GetFileNameWithoutExtension(mAdminPath) + ".store.json");
		}

		/// <summary>http://127.0.0.1:port/ ; an endpoint URL is BaseUrl + endpoint name.</summary>
		public string BaseUrl
		{
			get
			{
				return "http://127.0.0.1:" + mPort + "/";
			}
		}

		/// <summary>Country answered by GetGeoInfo.</summary>
		public string Country { get; set; } = "US";

		public void Start()
		{
			if (mRunning)
			{
				return;
			}
			LoadAdmin();
			LoadStore();
			mListener.Start();
			mRunning = true;
			mLoop = Task.Run(AcceptLoop);
		}

		public void Dispose()
		{
			if (!mRunning)
			{
				return;
			}
			mRunning = false;
			try
			{
				mListener.Stop();
				mListener.Close();
			}
			catch (ObjectDisposedException)
			{
			}
			// The request being answered finishes (and its change is written) before another server reads the store.
			mLoop.Wait(TimeSpan.FromSeconds(10));
		}

		private void LoadAdmin()
		{
			JObject admin = JObject.Parse(File.ReadAllText(mAdminPath));
			foreach (string name in new string[] { "achievementConfig", "messages", "awards" })
			{
				if (!(admin[name] is JArray))
				{
					admin[name] = new JArray();
				}
			}
			foreach (JToken award in (JArray)admin["awards"])
			{
				if (string.IsNullOrEmpty((string)award["rewardID"]))
				{
					award["rewardID"] = Guid.NewGuid().ToString("N");
				}
			}
			lock (mLock)
			{
				mAdmin = admin;
			}
		}

		/// <summary>Writes the admin data back, as a taken award leaves the file.</summary>
		private void SaveAdmin()
		{
			using (StreamWriter file = new StreamWriter(mAdminPath, false, new UTF8Encoding(false)))
			using (JsonTextWriter writer = new JsonTextWriter(file))
			{
				writer.Formatting = Formatting.Indented;
				writer.IndentChar = '\t';
				writer.Indentation = 1;
				mAdmin.WriteTo(writer);
			}
		}

		private JArray AdminList(string name)
		{
			return (JArray)mAdmin[name];
		}

		private static int FindFreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		private async Task AcceptLoop()
		{
			while (mRunning)
			{
				HttpListenerContext context;
				try
				{
					context = await mListener.GetContextAsync().ConfigureAwait(false);
				}
				catch (Exception)
				{
					if (!mRunning)
					{
						return;
					}
					continue;
				}
				Serve(context);
			}
		}

		private void Serve(HttpListenerContext context)
		{
			int status = 200;
			string body;
			try
			{
				Request request = Request.Read(context.Request);
				body = Dispatch(request, ref status);
			}
			catch (KeyNotFoundException e)
			{
				status = 404;
				body = e.Message;
			}
			catch (ArgumentException e)
			{
				status = 400;
				body = e.Message;
			}
			catch (Exception e)
			{
				status = 500;
				body = e.Message;
			}
			// What the request changed is in the store file before it is answered.
			SaveStore();
			try
			{
				byte[] bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
				context.Response.StatusCode = status;
				context.Response.ContentType = "text/plain; charset=utf-8";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception)
			{
			}
		}

		private string Dispatch(Request r, ref int status)
		{
			lock (mLock)
			{
				Touch(r.UUID);
				switch (r.Endpoint.ToLowerInvariant())
				{
				case "initguest": return InitGuest(r);
				case "syncguest": return SyncGuest(r);
				case "fbconnect": return "[" + FacebookAccount(r, r.Data(0), r.Data(1)) + "]"; // the client strips one wrapping character each side
				case "fbsync": return FacebookAccount(r, r.Data(1), r.Data(0));
				case "startup": return Startup(r);
				case "iapverify": status = 403; return "false";
				case "getgeoinfo": return GetGeoInfo(r);
				case "getuserdata": return GetUserData(r);
				case "reportonline": return ReportOnline(r);
				case "reportviolation": return ReportViolation(r);
				case "getadminawards": return GetAdminAwards(r);
				case "deleteadminaward": return DeleteAdminAward(r);
				case "kvpset": return KVPSet(r);
				case "globalleaderboard": return Leaderboard(r, ref status);
				case "zonedleaderboard": return Encode(Leaderboard(r, ref status)); // the weekly league's answers come encoded, as the client decodes them
				case "levelleaderboard": return LevelLeaderboard(r);
				case "sendgiftrequests": return SendGift(r);
				case "getgiftrequests": return GetGifts(r);
				case "deletegiftrequests": return DeleteGifts(r);
				case "sendchallenge": return SendChallenge(r);
				case "getchallenge": return GetChallenges(r);
				case "deletechallenge": return DeleteChallenge(r);
				case "buzzfriend": return BuzzFriend(r);
				case "sendbuddyrequest": return SendBuddyRequest(r);
				case "getbuddyrequests": return GetBuddyRequests(r);
				case "acceptbuddyrequests": return AnswerBuddyRequest(r, true);
				case "deletebuddyrequests": return AnswerBuddyRequest(r, false);
				case "getallbuddies": return GetBuddies(r);
				case "getfbfriends": return GetKnownPlayers(r);
				case "getrandomplayers":
				case "getglobalrandomplayers": return GetRandomPlayers(r);
				case "getmessages": return GetMessages(r);
				case "getachievementconfig": return AdminList("achievementConfig").ToString(Formatting.None); // CGAchievementConfig[], the same for the posted language
				default: status = 404; return "Unknown endpoint: " + r.Endpoint;
				}
			}
		}

		/// <summary>One parsed request: endpoint name and fields.</summary>
		internal sealed class Request
		{
			public string Endpoint = string.Empty;
			public readonly Dictionary<string, string> Fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

			public string UUID
			{
				get
				{
					return Get("uuid");
				}
			}

			/// <summary>Data(0) is "data", Data(i) is "data" + i.</summary>
			public string Data(int index)
			{
				return Get(index == 0 ? "data" : "data" + index);
			}

			public string Get(string key, string fallback = "")
			{
				string value;
				return Fields.TryGetValue(key, out value) ? value : fallback;
			}

			public int GetInt(string key, int fallback)
			{
				long value;
				return long.TryParse(Get(key), out value) ? (int)value : fallback;
			}

			public long GetLong(string key, long fallback)
			{
				long value;
				return long.TryParse(Get(key), out value) ? value : fallback;
			}

			public static Request Read(HttpListenerRequest http)
			{
				Request r = new Request();
				string path = http.Url.AbsolutePath.TrimEnd('/');
				r.Endpoint = path.Substring(path.LastIndexOf('/') + 1);
				r.AddForm(http.Url.Query.TrimStart('?'));
				if (http.HasEntityBody)
				{
					string text;
					using (StreamReader reader = new StreamReader(http.InputStream, http.ContentEncoding ?? Encoding.UTF8))
					{
						text = reader.ReadToEnd();
					}
					string type = http.ContentType ?? string.Empty;
					if (type.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
					{
						r.AddForm(text);
					}
					else if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
					{
						r.AddMultipart(text, type);
					}
					else if (text.Length > 0)
					{
						r.Fields["data"] = text;
					}
				}
				return r;
			}

			private void AddForm(string text)
			{
				if (string.IsNullOrEmpty(text))
				{
					return;
				}
				foreach (string pair in text.Split('&'))
				{
					if (pair.Length == 0)
					{
						continue;
					}
					int eq = pair.IndexOf('=');
					string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
					string value = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
					Fields[key] = value;
				}
			}

			private void AddMultipart(string text, string contentType)
			{
				int at = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
				if (at < 0)
				{
					return;
				}
				string boundary = "--" + contentType.Substring(at + 9).Trim('"', ' ');
				foreach (string part in text.Split(new string[] { boundary }, StringSplitOptions.RemoveEmptyEntries))
				{
					int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
					int nameAt = part.IndexOf("name=\"", StringComparison.Ordinal);
					if (headerEnd < 0 || nameAt < 0 || nameAt > headerEnd)
					{
						continue;
					}
					int nameEnd = part.IndexOf('"', nameAt + 6);
					string name = part.Substring(nameAt + 6, nameEnd - nameAt - 6);
					string value = part.Substring(headerEnd + 4);
					if (value.EndsWith("\r\n", StringComparison.Ordinal))
					{
						value = value.Substring(0, value.Length - 2);
					}
					Fields[name] = value;
				}
			}
		}
	}
}
