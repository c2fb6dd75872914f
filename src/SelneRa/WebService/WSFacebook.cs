using SelneRa;

/// <summary>
/// Game server calls for players signed in with Facebook, posted like the other web service calls
/// to the URLs of ProductConfig with the player's UUID.
/// </summary>
public static class WSFacebook
{
	/// <summary>
	/// Links the Facebook account: data = the access token, data1 = the local save data. The answer
	/// is the account's save data.
	/// </summary>
	public static void FBConnect(WebServiceEventHandler inHandler, string inAccessToken, string inLocalData, object inUserData = null)
	{
		WebRequest request = WebService.Create(WebService.GetURL(c => c.FBConnect), inHandler, inUserData);
		request.AddData(inAccessToken);
		request.AddData(inLocalData);
		request.Execute();
	}

	/// <summary>
	/// Syncs the local save data of the signed-in Facebook account: data = the local save data, data1 =
	/// the access token (on another device the token names the account). The answer is the save data to use.
	/// </summary>
	public static void FBSync(WebServiceEventHandler inHandler, string inLocalData, object inUserData = null)
	{
		WebRequest request = WebService.Create(WebService.GetURL(c => c.FBSync), inHandler, inUserData);
		request.AddData(inLocalData);
		request.AddData(Facebook.Unity.AccessToken.CurrentAccessToken.TokenString);
		request.Execute();
	}

	/// <summary>
	/// inFriendIDsJson is a JSON array of the Facebook ids of friends who play; the answer is a JSON
	/// array of their players (CGPlayerInfo).
	/// </summary>
	public static void GetFBFriends(WebServiceEventHandler inHandler, string inFriendIDsJson, object inUserData = null)
	{
		WebRequest request = WebService.Create(WebService.GetURL(c => c.GetFBFriends), inHandler, inUserData);
		request.AddData(inFriendIDsJson);
		request.Execute();
	}

	/// <summary>
	/// inPlayerIDsJson is a JSON array of player ids; the answer maps each id to its level results.
	/// </summary>
	public static void LevelLeaderboard(WebServiceEventHandler inHandler, string inPlayerIDsJson, object inUserData = null)
	{
		WebRequest request = WebService.Create(WebService.GetURL(c => c.LevelLeaderboard), inHandler, inUserData);
		request.AddData(inPlayerIDsJson);
		request.Execute();
	}
}
