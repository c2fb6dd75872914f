using System;
using SelneRa;

/// <summary>
/// Friend (buddy) calls. Players are named by buddy code or UUID; lists come back as JSON arrays
/// of CGPlayerInfo, a single player's data (GetUserData) as UserData JSON or "false" when unknown.
/// </summary>
public static class WSBuddySystem
{
	/// <summary>
	/// Called with the buddy code once the server has taken a friend request.
	/// </summary>
	public static Action<string> OnBuddyRequestSent;

	/// <summary>
	/// Asks the player with this buddy code to be a friend; ERROR when no player has the code.
	/// </summary>
	public static void SendBuddyRequest(WebServiceEventHandler inHandler, string inBuddyCode, object inUserData = null)
	{
		WebServiceEventHandler handler = (inEvent, inData, inObject) =>
		{
			if (inEvent == WebServiceEvent.COMPLETE && OnBuddyRequestSent != null)
			{
				OnBuddyRequestSent(inBuddyCode);
			}
			if (inHandler != null)
			{
				inHandler(inEvent, inData, inObject);
			}
		};
		WebRequest request = WebService.Create(WebService.GetURL(c => c.SendBuddyRequest), handler, inUserData);
		request.AddData(inBuddyCode);
		request.Execute();
	}

	/// <summary>
	/// The players who asked to be the player's friend.
	/// </summary>
	public static void GetBuddyRequests(WebServiceEventHandler inHandler, object inUserData = null)
	{
		WebService.Create(WebService.GetURL(c => c.GetBuddyRequests), inHandler, inUserData).Execute();
	}

	/// <summary>
	/// inBuddyCodesJson: a JSON array of the requesters' buddy codes or UUIDs.
	/// </summary>
	public static void AcceptBuddyRequests(WebServiceEventHandler inHandler, string inBuddyCodesJson, object inUserData = null)
	{
		WebRequest request = WebService.Create(WebService.GetURL(c => c.AcceptBuddyRequests), inHandler, inUserData);
		request.AddData(inBuddyCodesJson);
		request.Execute();
	}

	public static void DeleteBuddyRequests(WebServiceEventHandler inHandler, string inBuddyCodesJson, object inUserData = null)
	{
		WebRequest request = WebService.Create(WebService.GetURL(c => c.DeleteBuddyRequests), inHandler, inUserData);
		request.AddData(inBuddyCodesJson);
		request.Execute();
	}

	public static void GetAllBuddies(WebServiceEventHandler inHandler, object inUserData = null)
	{
		WebService.Create(WebService.GetURL(c => c.GetAllBuddies), inHandler, inUserData).Execute();
	}

	/// <summary>
	/// The saved data of the player with this UUID (or Facebook id).
	/// </summary>
	public static void GetUserData(WebServiceEventHandler inHandler, string inPlayerID, object inUserData = null)
	{
		WebRequest request = WebService.Create(WebService.GetURL(c => c.GetUserData), inHandler, inUserData);
		request.AddData(inPlayerID);
		request.Execute();
	}

	/// <summary>
	/// Up to inCount other players from anywhere, most recently seen first: Facebook players when
	/// inFacebookUsers is true, guests when false.
	/// </summary>
	public static void GetGlobalRandomPlayers(WebServiceEventHandler inHandler, int inCount, bool inFacebookUsers = true, object inUserData = null)
	{
		WebRequest request = WebService.Create(WebService.GetURL(c => c.GetGlobalRandomPlayers), inHandler, inUserData);
		request.AddData(inCount.ToString());
		request.AddData(inFacebookUsers ? "true" : "false");
		request.Execute();
	}

	/// <summary>
	/// As GetGlobalRandomPlayers, limited to players of the player's country.
	/// </summary>
	public static void GetRandomPlayersByLocation(WebServiceEventHandler inHandler, int inCount, bool inFacebookUsers = true, object inUserData = null)
	{
		WebRequest request = WebService.Create(WebService.GetURL(c => c.GetRandomPlayers), inHandler, inUserData);
		request.AddData(inCount.ToString());
		request.AddData(inFacebookUsers ? "true" : "false");
		request.AddData(UserData.pInstance != null ? UserData.pInstance.Country : string.Empty);
		request.Execute();
	}
}
