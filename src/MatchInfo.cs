using UnityEngine;

/// <summary>
/// Tracks data from superbowl that needs to persist across scenes
/// </summary>
public class MatchInfo
{
	public uint highScore;
	public bool[] matchBalls;
	public int matchID;
	public int stageID;
	public int index;
	public bool bagAwarded = false;
	
	/// <summary>
	/// Every key must be present and boxed as the exact type cast here. A missing key throws, and
	/// highScore must arrive as an int before it becomes a uint.
	/// </summary>
	public void FromJson(System.Collections.Generic.Dictionary<string, object> dictionary)
	{
		highScore = (uint)(int)dictionary["highScore"];
		matchBalls = (bool[])dictionary["matchBalls"];
		matchID = (int)dictionary["matchID"];
		stageID = (int)dictionary["stageID"];
		index = (int) dictionary["index"];
		bagAwarded = (bool) dictionary["bagAwarded"];
	}
}
