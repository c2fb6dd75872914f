// Stand-in for the Facebook Unity SDK: FB calls answered in this process for one local test user (a new one each
// process) with no friends who play the game, and two who do not (the invitable friends); the app request dialog
// answers on the next frame. The game's server learns whose access token it is given, as Graph tells a server.
// A login is kept on the device (Facebook.json in the data folder) until LogOut; Init takes it up again, its user too.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.Unity
{
	public static class FB
	{
		// The one user a login gives; Graph "me" queries answer from these fields.
		private static readonly Dictionary<string, object> TestUser = new Dictionary<string, object>
		{
			{ "id", "1000" + new Random().NextInt64(10000000000L, 100000000000L) },
			{ "name", "Test User" },
			{ "first_name", "Test" },
			{ "last_name", "User" },
			{ "email", "test.user@example.com" },
			{ "currency", new Dictionary<string, object> { { "user_currency", "USD" }, { "currency_offset", 100 }, { "usd_exchange", 1.0 }, { "usd_exchange_inverse", 1.0 } } }
		};

		// The test user's friends who do not play the game, as Graph's invitable_friends lists them (the picture URL
		// carries the id the game keys its recent invites by).
		private static readonly List<object> InvitableFriends = new List<object>
		{
			InvitableFriend("invite-token-1", "Ana Lopez", "ana"),
			InvitableFriend("invite-token-2", "Ben Carter", "ben")
		};

		private static int mNextId = 1;

		// The access tokens the logins gave.
		private static readonly HashSet<string> IssuedTokens = new HashSet<string>();

		public static string AppId { get; private set; } = string.Empty;

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			if (File.Exists(LoginPath()))
			{
				JObject login = JObject.Parse(File.ReadAllText(LoginPath()));
				TestUser["id"] = (string)login["user_id"];
				AccessToken.CurrentAccessToken = new AccessToken((string)login["access_token"], (string)login["user_id"], login["granted_permissions"].ToObject<List<string>>());
				IssuedTokens.Add(AccessToken.CurrentAccessToken.TokenString);
			}
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			FBResult result = new FBResult();
			if (!IsInitialized)
			{
				result.Error = "FB.Init has not been called";
			}
			else
			{
				List<string> granted = permissions != null ? new List<string>(permissions) : new List<string> { "public_profile" };
				string userId = (string)TestUser["id"];
				AccessToken token = new AccessToken(Guid.NewGuid().ToString("N"), userId, granted);
				AccessToken.CurrentAccessToken = token;
				IssuedTokens.Add(token.TokenString);
				result.RawResult = Write(new Dictionary<string, object>
				{
					{ "user_id", userId },
					{ "access_token", token.TokenString },
					{ "granted_permissions", granted },
					{ "declined_permissions", new List<string>() }
				});
				File.WriteAllText(LoginPath(), result.RawResult);
			}
			if (callback != null)
			{
				callback(result);
			}
		}

		/// <summary>Graph's answer to the game's server for an access token: its user's id and names, or null for a token no login gave.</summary>
		internal static Dictionary<string, object> UserOfToken(string accessToken)
		{
			return accessToken != null && IssuedTokens.Contains(accessToken) ? UserFields("id,name,first_name,last_name") : null;
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
			File.Delete(LoginPath());
		}

		/// <summary>The host's new start of the game, as a new process: the SDK is loaded again, not yet initialized and with no login until Init takes up the one the device keeps.</summary>
		public static void Restart()
		{
			IsInitialized = false;
			AccessToken.CurrentAccessToken = null;
		}

		private static string LoginPath()
		{
			return Path.Combine(UnityEngine.Application.persistentDataPath, "Facebook.json");
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			FBResult result = new FBResult();
			if (!IsLoggedIn)
			{
				result.Error = "400 Bad Request";
			}
			else
			{
				string path = query;
				string fields = null;
				int question = query.IndexOf('?');
				if (question >= 0)
				{
					path = query.Substring(0, question);
					fields = ReadParameter(query.Substring(question + 1), "fields");
				}
				path = path.Trim('/');
				if (method == HttpMethod.DELETE)
				{
					result.RawResult = Write(new Dictionary<string, object> { { "success", true } });
				}
				else if (path == "me" || path == (string)TestUser["id"])
				{
					result.RawResult = Write(UserFields(fields));
				}
				else if (path == "me/invitable_friends")
				{
					result.RawResult = Write(new Dictionary<string, object> { { "data", InvitableFriends } });
				}
				else if (path.StartsWith("me/", StringComparison.Ordinal))
				{
					result.RawResult = Write(new Dictionary<string, object> { { "data", new List<object>() } });
				}
				else
				{
					result.Error = "404 Not Found";
				}
			}
			if (callback != null)
			{
				callback(result);
			}
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			FBResult result = new FBResult();
			if (!IsLoggedIn)
			{
				result.Error = "400 Bad Request";
			}
			else
			{
				result.RawResult = Write(new Dictionary<string, object>
				{
					{ "request", NextId() },
					{ "to", to != null ? new List<string>(to) : new List<string>() }
				});
			}
			if (callback != null)
			{
				// The request dialog answers when it closes, on a later frame, as the device's dialog does.
				new UnityEngine.GameObject("FacebookRequestDialog").AddComponent<RequestDialog>().mAnswer = () => callback(result);
			}
		}

		// The app request dialog: it closes on its first frame and gives its answer.
		private sealed class RequestDialog : UnityEngine.MonoBehaviour
		{
			internal Action mAnswer;

			private void Update()
			{
				Destroy(gameObject);
				mAnswer();
			}
		}

		public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
		{
			FBResult result = new FBResult();
			result.RawResult = Write(new Dictionary<string, object> { { "postId", NextId() } });
			if (callback != null)
			{
				callback(result);
			}
		}

		public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
		{
			// The app was not opened from a link, so the link is empty.
			FBResult result = new FBResult();
			result.Url = string.Empty;
			result.RawResult = Write(new Dictionary<string, object> { { "url", string.Empty }, { "did_complete", true } });
			if (callback != null)
			{
				callback(result);
			}
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
		}

		public static class Mobile
		{
			public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
			{
				FBResult result = new FBResult();
				result.RawResult = Write(new Dictionary<string, object> { { "didComplete", true } });
				if (callback != null)
				{
					callback(result);
				}
			}
		}

		private static Dictionary<string, object> InvitableFriend(string token, string name, string pictureId)
		{
			Dictionary<string, object> url = new Dictionary<string, object> { { "url", "https://scontent.example/p50x50/" + pictureId + ".jpg" } };
			return new Dictionary<string, object> { { "id", token }, { "name", name }, { "picture", new Dictionary<string, object> { { "data", url } } } };
		}

		private static Dictionary<string, object> UserFields(string fields)
		{
			Dictionary<string, object> answer = new Dictionary<string, object>();
			string[] names = string.IsNullOrEmpty(fields) ? new[] { "id", "name" } : fields.Split(',');
			foreach (string name in names)
			{
				object value;
				if (TestUser.TryGetValue(name.Trim(), out value))
				{
					answer[name.Trim()] = value;
				}
			}
			return answer;
		}

		// Reads one parameter of a query; the value runs to the next '&' (so "limit=1000,fields=a,b" gives "a,b" for fields).
		private static string ReadParameter(string queryString, string name)
		{
			foreach (string part in queryString.Split('&'))
			{
				int at = part.IndexOf(name + "=", StringComparison.Ordinal);
				if (at == 0 || (at > 0 && (part[at - 1] == ',' || part[at - 1] == '&')))
				{
					return part.Substring(at + name.Length + 1);
				}
			}
			return null;
		}

		private static string NextId()
		{
			return (mNextId++).ToString();
		}

		private static string Write(object value)
		{
			return JsonConvert.SerializeObject(value);
		}
	}
}
