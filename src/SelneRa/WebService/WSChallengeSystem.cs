using SelneRa;

/// <summary>
/// Offline challenge calls. A challenge goes out as CGChallengeData JSON; the server keeps it for
/// its Receivers, and one sent again with a known ChallengeID replaces the stored one.
/// GetChallenges answers a JSON array of the challenges sent to the player.
/// </summary>
public static class WSChallengeSystem
{
	public static void SendChallenge(WebServiceEventHandler inHandler, string inChallengeJson, object inUserData = null)
	{
		WebRequest request = WebService.Create(WebService.GetURL(c => c.SendChallenge), inHandler, inUserData);
		request.AddData(inChallengeJson);
		request.Execute();
	}

	public static void GetChallenges(WebServiceEventHandler inHandler, object inUserData = null)
	{
		WebService.Create(WebService.GetURL(c => c.GetChallenge), inHandler, inUserData).Execute();
	}

	public static void DeleteChallenge(WebServiceEventHandler inHandler, string inChallengeID, object inUserData = null)
	{
		WebRequest request = WebService.Create(WebService.GetURL(c => c.DeleteChallenge), inHandler, inUserData);
		request.AddData(inChallengeID);
		request.Execute();
	}

	/// <summary>
	/// Reminds the receivers of the challenge (CGChallengeData JSON) that it waits for them.
	/// </summary>
	public static void BuzzFriend(WebServiceEventHandler inHandler, string inChallengeJson, object inUserData = null)
	{
		WebRequest request = WebService.Create(WebService.GetURL(c => c.BuzzFriend), inHandler, inUserData);
		request.AddData(inChallengeJson);
		request.Execute();
	}
}
