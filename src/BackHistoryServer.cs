/*
 * String constants name the award types and award categories. ServerAwards is a plain record of
 * one award: its id, name, type, zone, value, score and rank.
 */
using System.Security.Principal;
using SelneRa;
using UnityEngine;

public class ServerAwardType
{
    public const string Coins = "Coins";
    public const string Cash = "Cash";
    public const string Heart = "Heart";
    /// <summary>
    /// The stored value contains a space, so comparisons must use this value and not the constant's
    /// name.
    /// </summary>
    public const string UnlimitedHeart = "Unlimited Hearts";
    public const string Level = "Level";
    public const string Kick = "Kick";
    public const string Ban = "Ban";
    public const string Unban = "Unban";
    public const string Bag = "Bag";
    public const string Zone = "Zone";
    public const string Medals = "Medals";
}
public class AwardCategory
{
    public const string TournamentAward = "LeaderboardAwards";
    public const string ServerAward = "ServerAwards";
    public const string ServerMessage = "ServerMessage";
	public const string LeagueReward = "LeagueReward";
    public const string AdminToolAward = "AdminToolAward";
}
public class ServerAwards
{
    public string rewardID;
    public string rewardName;
    public string rewardsType;
    public string Zone;
    public int rewardsValue;
    public int score;
    public int rank;
   
}
