// Stand-in for the Facebook Unity SDK: the access token of the logged-in user.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		internal AccessToken(string tokenString, string userId, IEnumerable<string> permissions)
		{
			TokenString = tokenString;
			UserId = userId;
			Permissions = new List<string>(permissions);
		}

		public string TokenString { get; private set; }

		public string UserId { get; private set; }

		public IEnumerable<string> Permissions { get; private set; }
	}
}
