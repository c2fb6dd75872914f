/*
 * Two data holders: MatchSocialInfo bundles a match ID with a profile image URL and a friend
 * count, and LBMatchInfo fills its fields from a dictionary.
 */
using UnityEngine;

public struct MatchSocialInfo
{
	public int matchId;
	public string fbProfileImageUrl;
	public int numFriendsStuckHere;

	public MatchSocialInfo(int matchId, string fbProfileImageUrl, int numFriendsStuckHere)
	{
		this.matchId = matchId;
		this.fbProfileImageUrl = fbProfileImageUrl;
		this.numFriendsStuckHere = numFriendsStuckHere;
	}
}

/// <summary>
/// Tracks data from Leader board Match scene that needs to persist across scenes
/// </summary>
public class LBMatchInfo
{
	public int highScore;
	public bool[] matchBalls;
	public int matchID;
	public int stageID;
	public int index;
	
	public void FromJson(System.Collections.Generic.Dictionary<string, object> dictionary)
	{
		// Each key must be present and hold exactly the boxed type it is cast to, or the lookup or
		// cast throws.
		highScore = (int)dictionary["highScore"];
		matchBalls = (bool[])dictionary["matchBalls"];
		matchID = (int)dictionary["matchID"];
		stageID = (int)dictionary["stageID"];
		index = (int) dictionary["index"];
	}
}
