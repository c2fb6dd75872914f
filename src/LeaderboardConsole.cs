/*
 * Provides a console command group for testing and administering leaderboards. Start registers the
 * component with UiConsole under "lb". OnExecute then gets the words after that prefix, picks a
 * branch by the first word, resolves a leaderboard name and numeric parameters, and starts an
 * asynchronous WSLeague request. Each request names one of the private callbacks below, which run
 * when the service answers: they log the raw response and print it to the console, and some also
 * write it to a local file and deserialize it into LBEntry records to report a count. The class
 * keeps no fields, so no state carries over between commands.
 */
using System.Collections.Generic;
using SelneRa;
using SelneRa.Facebook;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

/// <summary>
/// Implements IConsole so UiConsole can route "lb" help and command requests to OnHelp and
/// OnExecute.
/// </summary>
public class LeaderboardConsole : BaseBehaviour, IConsole
{
    void Start()
    {
        // Registration happens in Start, so "lb" commands are not available until this component
        // has started.
        UiConsole.Register("lb", this);
    }

    public void OnHelp()
    {
        // For example, postfriends builds its entries from the Facebook game friend list held by
        // FacebookManager.
        SelneRa.UiConsole.WriteLine("Most of the commands work only for FB users");
    }

    /// <summary>
    /// args[0] selects the subcommand and is read with no length check. Several branches also read
    /// args[1] or args[2] before they check the count. Numeric arguments go through int.Parse,
    /// which throws FormatException on non-numeric text. An unrecognised subcommand matches no
    /// branch and produces no output.
    /// </summary>
    public bool OnExecute(string[] args, string baseCommand)
    {
        if (args [0] == "post")
        {
            // The two post forms differ in argument count: zone needs exactly five words (post
            // zone selector totalwinnings zone) and glb exactly six.
            if (args [1] == "zone")
            {
                if (args.Length == 5)
                {
                    // Selector rule shared by most branches: "w" picks weekly, "a" picks all-time,
                    // and any other value, including "d", falls back to daily. For example, "lb
                    // post zone a 500 EU" posts 500 to the all-time board for zone "EU".
                    string lbName = WSLeague.pDailyLeaderboard;
                    if (args [2] == "w")
                    {
                        lbName = WSLeague.pWeeklyLeaderboard;
                    }
                    else if (args [2] == "a")
                    {
                        lbName = WSLeague.pAllTimeLeaderboard;
                    }

                    int totalwinnings = int.Parse(args [3]);    
                    string zone = args [4];

                    UiConsole.WriteLine("Posting to global leaderboard, totalWinnings : " + totalwinnings);
                    // Uses the same callback as the glb form, so zone post results print with the
                    // global leaderboard wording.
                    SelneRa.WSLeague.PostToZonedLeaderboard(OnPostToGlobalLeaderboard, lbName, totalwinnings, zone);
                }   
                else
                {
                    UiConsole.WriteLine("Error: \nUsage Zone : lb post zone {lbname} {totalwinnings} {zone}");
                }
            }
            else if (args [1] == "glb") 
            {
                if (args.Length == 6)
                {
                    string lbName = WSLeague.pDailyLeaderboard;
                    if (args [2] == "w")
                    {
                        lbName = WSLeague.pWeeklyLeaderboard;
                    }
                    else if (args [2] == "a")
                    {
                        lbName = WSLeague.pAllTimeLeaderboard;
                    }

                    // Argument order is fixed. For example, "lb post glb d 1200 300 4" sends
                    // accumulatedScore 1200, roundScore 300 and goals 4 to the daily board.
                    int accumulatedScore = int.Parse(args [3]);    
                    int roundScore = int.Parse(args [4]);    
                    int goals = int.Parse(args [5]);    

                    WSLeague.PostToGlobalLeaderboard(OnPostToGlobalLeaderboard, lbName, accumulatedScore, roundScore, goals);
                } 
                else
                {
                    UiConsole.WriteLine("Error: \nUsage GlobalLeaderboard : lb post glb {lbname} {accumulatedScore} {roundScore} {goals}");
                }
            }
            else 
            {
                UiConsole.WriteLine("Error: \nUsage For Zone : lb post zone {lbname} {totalwinnings} {zone} \n or \n For GlobalLeaderboard : lb post glb {lbname} {accumulatedScore} {roundScore} {goals}");
            }
        }
        else if (args [0] == "pstrnd")
        {
            // pstrnd seeds a board with generated entries; the zone form needs seven words: pstrnd
            // zone selector count min max zone.
            if (args [1] == "zone")
            {
                if (args.Length == 7)
                {
                    string lbName = WSLeague.pDailyLeaderboard;
                    if (args [2] == "w")
                    {
                        lbName = WSLeague.pWeeklyLeaderboard;
                    }
                    else if (args [2] == "a")
                    {
                        lbName = WSLeague.pAllTimeLeaderboard;
                    }

                    int count = int.Parse(args [3]);    
                    int min = int.Parse(args [4]);    
                    int max = int.Parse(args [5]);  

                    // Each generated entry gets one of these seven country codes, picked
                    // uniformly.
                    string[] countryCodes = new string[7] {"IN","US","AU","CA","BR","JP","NZ"};
                    // RandomNames.txt holds comma-separated entries. Each entry is later split on
                    // ':', and the part before the colon is used as the player name.
                    string[] strArray = FileUtilities.ReadFromFile("RandomNames.txt").Split(',');
                    List<string> names = new List<string>(strArray);
                    // Shuffling gives a different name order on each run, while the loop still
                    // takes the first count entries. count must not exceed the number of entries
                    // in the file, or names[i] throws ArgumentOutOfRangeException.
                    Utilities.ShuffleList(names);

                    for (int i = 0; i < count; i++)
                    {
                        // Unity's integer Random.Range excludes the upper bound, so min 100 and
                        // max 500 gives scores from 100 to 499. When min equals max, the result is
                        // min.
                        int score = Random.Range(min, max);    
                        // Indices 0 to 6 are possible, because Length is excluded, so every code
                        // can be chosen.
                        string countryCode = countryCodes[Random.Range(0, countryCodes.Length)];
                        UiConsole.WriteLine("Posting to global leaderboard score : " + score);
                        // No callback is passed, so the outcome of these posts is never reported.
                        // The name part of the entry fills both the name argument and the last
                        // argument, and args[6] supplies the zone.
                        SelneRa.WSLeague.PostToZonedLeaderboardRandom(null, lbName, score, names[i].Split(':')[0], countryCode, args [6], names[i].Split(':')[0]);
                    }
                }   
                else
                {
                    UiConsole.WriteLine("Error: \nUsage Zone : lb pstrnd zone {lbname} {count} {min} {max} {zone}");
                }
            }
            else if (args [1] == "glb") 
            {
                // The glb form needs eight words: pstrnd glb selector count min max roundScore
                // goals. Only the score is randomised; roundScore and goals are the same for every
                // generated entry.
                if (args.Length == 8)
                {
                    string lbName = WSLeague.pDailyLeaderboard;
                    if (args [2] == "w")
                    {
                        lbName = WSLeague.pWeeklyLeaderboard;
                    }
                    else if (args [2] == "a")
                    {
                        lbName = WSLeague.pAllTimeLeaderboard;
                    }

                    int count = int.Parse(args [3]);    
                    int min = int.Parse(args [4]);   
                    int max = int.Parse(args [5]);    
                    int roundScore = int.Parse(args [6]);    
                    int goals = int.Parse(args [7]);    

                    string[] countryCodes = new string[7] {"IN","US","AU","CA","BR","JP","NZ"};
                    string[] strArray = FileUtilities.ReadFromFile("RandomNames.txt").Split(',');
                    List<string> names = new List<string>(strArray);
                    Utilities.ShuffleList(names);

                    for (int i = 0; i < count; i++)
                    {
                        int score = Random.Range(min, max);    
                        string countryCode = countryCodes[Random.Range(0, countryCodes.Length)];
                        UiConsole.WriteLine("Posting to global leaderboard score : " + score);
                        // Here each entry must contain a colon, because the part after it is
                        // passed as the final argument. An entry without a colon throws
                        // IndexOutOfRangeException.
                        WSLeague.PostToGlobalLeaderboardRandom(null, lbName, score, roundScore, goals, names[i].Split(':')[0], countryCode, names[i].Split(':')[1]);
                    }
                } 
                else
                {
                    UiConsole.WriteLine("Error: \nUsage GlobalLeaderboard : lb pstrnd glb {lbname} {count} {min} {max} {roundScore} {goals}");
                }
            }
            else 
            {
                UiConsole.WriteLine("Error: \nUsage For Zone : lb pstrnd zone {lbname} {count} {min} {max} {zone} \n or \n For GlobalLeaderboard : lb pstrnd glb {lbname} {count} {min} {max} {roundScore} {goals}");
            }
        }
        else if (args [0] == "postfriends")
        {
            // Needs the selector plus min and max. Only "w" selects weekly; every other selector,
            // including "a", gives daily.
            if (args.Length == 4)
            {            
                string lbName = WSLeague.pDailyLeaderboard;
                if (args [1] == "w")
                {
                    lbName = WSLeague.pWeeklyLeaderboard;
                }

                int min = int.Parse(args [2]);    
                int max = int.Parse(args [3]);    

                string[] countryCodes = new string[7] {"IN","US","AU","CA","BR","JP","NZ"};
                // Sends one post for each game friend ID returned by FacebookManager; an empty
                // list sends and prints nothing.
                List<string> ids = FacebookManager.Instance.GetGameFriendIDs();
                for (int i = 0; i < ids.Count; i++)
                {
                    int score = Random.Range(min, max);    
                    // Random value from 25 to 99, since the upper bound is excluded.
                    int roundScore = Random.Range(25, 100);            
                    string countryCode = countryCodes[Random.Range(0, countryCodes.Length)];
                    UiConsole.WriteLine("Posting to global friend leaderboard, score : " + score);
                    // Compared with the glb call above, the fixed 250 sits where that call passes
                    // roundScore, and the random 25 to 99 value sits in the goals position. The
                    // friend's Facebook name and ID fill the name and ID arguments.
                    WSLeague.PostToGlobalLeaderboardRandom(null, lbName, score, 250L, roundScore, FacebookManager.Instance.GetFBNameByID(ids[i]), countryCode, ids[i]);
                }
            }
            else
            {
                UiConsole.WriteLine("Error: enter min & max score range. \nUsage : lb postfriends w/d 200 2000");
            }
        }
        else if (args [0] == "get")
        {
            // The zone form takes get zone selector zoneName, with an optional fifth word. Any
            // other length prints the message but sends no request.
            if (args [1] == "zone")
            {
                string lbName = WSLeague.pDailyLeaderboard;
                if (args [2] == "w")
                {
                    lbName = WSLeague.pWeeklyLeaderboard;
                }
                else if (args [2] == "a")
                {
                    lbName = WSLeague.pAllTimeLeaderboard;
                }

                UiConsole.WriteLine("getting my rank in global leaderboard");
                if (args.Length == 4)
                {
                    // Both rank queries share OnGetGlobalLeaderboard, which saves the response to
                    // MyRank.txt.
                    SelneRa.WSLeague.GetZonedLeaderboardRank(OnGetGlobalLeaderboard, lbName, args [3]);
                }
                else if (args.Length == 5)
                {
                    SelneRa.WSLeague.GetZonedLeaderboardRank(OnGetGlobalLeaderboard, lbName, args [3], args [4]);
                }
            }
            else if (args [1] == "glb") 
            {
                string lbName = WSLeague.pDailyLeaderboard;
                if (args [2] == "w")
                {
                    lbName = WSLeague.pWeeklyLeaderboard;
                }
                else if (args [2] == "a")
                {
                    lbName = WSLeague.pAllTimeLeaderboard;
                }

                UiConsole.WriteLine("getting my rank in global leaderboard");

                // In the glb form the third word serves both as the selector and as the third
                // parameter of the request. With more than three words, args[3] is passed as well.
                if (args.Length == 3)
                {
                    WSLeague.GetGlobalLeaderboardRank(OnGetGlobalLeaderboard, lbName, args [2]);
                }
                else 
                {
                    WSLeague.GetGlobalLeaderboardRank(OnGetGlobalLeaderboard, lbName, args [2], args [3]);
                }
            }
        }
        else if (args [0] == "leaders")
        {
            // Takes a selector and a page number, and accepts only d or w, so "a" gives daily. For
            // example, "lb leaders w 2" requests page 2 of the weekly board.
            if (args.Length == 3)
            {
                string lbName = WSLeague.pDailyLeaderboard;
                if (args [1] == "w")
                {
                    lbName = WSLeague.pWeeklyLeaderboard;
                }

                int page = int.Parse(args [2]);
                UiConsole.WriteLine("getting global leaderboard leaders for page : " + page);
                WSLeague.GetGlobalLeaderboardLeaders(OnGetGlobalLeaderboardLeaders, lbName, page);
            }
            else
            {
                UiConsole.WriteLine("Error: enter page. \nUsage : lb leaders d/w 1");
            }
        }
        else if (args [0] == "nearby")
        {
            // nearby and friends take only the selector. Their callbacks save the responses to
            // NearByPlayers.txt and Friends.txt respectively.
            if (args.Length == 2)
            {
                string lbName = WSLeague.pDailyLeaderboard;
                if (args [1] == "w")
                {
                    lbName = WSLeague.pWeeklyLeaderboard;
                }
                UiConsole.WriteLine("getting nearby players.");
                WSLeague.GetNearbyPlayers(OnGetNearbyPlayers, lbName);
            }
            else
            {
                UiConsole.WriteLine("Error: enter \nUsage : lb nearby d/w");
            }
        }
        else if (args [0] == "friends")
        {
            if (args.Length == 2)
            {            
                string lbName = WSLeague.pDailyLeaderboard;
                if (args [1] == "w")
                {
                    lbName = WSLeague.pWeeklyLeaderboard;
                }
                UiConsole.WriteLine("getting global leaderboard of friends.");
                SelneRa.WSLeague.GetFriendsGlobalLeaderboard(OnGetFriendsGlobalLeaderboard, lbName);
            }
            else
            {
                UiConsole.WriteLine("Error: enter \nUsage : lb friends d/w");
            }
        }
        else if (args [0] == "delete" || args [0] == "del")
        {
            // delete and del accept "d" or "w"; any other value is treated as a special mission
            // board suffix.
            if (args.Length == 2)
            {            
                string lbName = WSLeague.pDailyLeaderboard;
                if (args [1] == "w") {
                    lbName = WSLeague.pWeeklyLeaderboard;
                } else if (args [1] != "d" && args [1] != "w") {                    
                    // For example, "lb delete 3" deletes the board named
                    // heroes_special_mission_lb_3.
                    lbName = "heroes_special_mission_lb_" + args [1];
                }
                UiConsole.WriteLine("Deleting global leaderboard : " + lbName);
                WSLeague.DeleteGlobalLeaderboard(OnDeleteLeaderboard, lbName);
            }
            else
            {
                UiConsole.WriteLine("Error: enter leaderboard name to delete. \nUsage : lb delete D/W");
            }
        }
        else if (args [0] == "remove" || args [0] == "rm")
        {
            if (args.Length == 2)
            {            
                string lbName = WSLeague.pDailyLeaderboard;
                if (args [1] == "w")
                {
                    lbName = WSLeague.pWeeklyLeaderboard;
                }
                UiConsole.WriteLine("Removing current player from global leaderboard : " + lbName);
                // Removes the local player, identified by Utilities.GetUUID(), rather than a uuid
                // taken from the arguments.
                WSLeague.RemoveUserFromleaderboard(OnRemoveUserFromleaderboard, lbName, Utilities.GetUUID());
            }
            else
            {
                UiConsole.WriteLine("Error: enter leaderboard name from which to remove the player. \nUsage : lb remove D/W");
            }
        }
        else if (args [0] == "del")
        {            
            if (args.Length == 3)
            {            
                int index = int.Parse(args [1]) - 1;    
                string lbName = "heroes_special_mission_lb_" + index;
                UiConsole.WriteLine("Removing from global leaderboard : " + lbName);
                WSLeague.RemoveUserFromleaderboard(OnRemoveUserFromleaderboard, lbName, args [2]);
            }
            else
            {
                UiConsole.WriteLine("Error: enter leaderboard name from which to remove the player. \nUsage : lb remove D/W");
            }
        }
        else if (args [0] == "rmzone")
        {            
            // rmzone uses args[1] verbatim as the board name, with no selector mapping, and
            // args[2] as the uuid to remove.
            if (args.Length == 3)
            {
                UiConsole.WriteLine("Removing from zoned leaderboard : " + args [1]);
                WSLeague.RemoveUserFromleaderboard(OnRemoveUserFromleaderboard, args [1], args [2]);
            }
            else
            {
                UiConsole.WriteLine("Usage : lb rmzone zoneName uuid");
            }
        }
        else if (args [0] == "kick")
        {            
            // kick differs from remove only in taking the player uuid from args[2] instead of
            // using the local UUID.
            if (args.Length == 3)
            {            
                string lbName = WSLeague.pDailyLeaderboard;
                if (args [1] == "w")
                {
                    lbName = WSLeague.pWeeklyLeaderboard;
                }
                UiConsole.WriteLine("Removing current player from global leaderboard : " + lbName);
                WSLeague.RemoveUserFromleaderboard(OnRemoveUserFromleaderboard, lbName, args [2]);
            }
            else
            {
                UiConsole.WriteLine("Error: enter leaderboard name from which to kick the player. \nUsage : lb kick D/W uuid");
            }
        }
        else if (args [0] == "ban")
        {            
            // ban and unban add or remove the uuid in args[2] on the blacklist of the daily or
            // weekly board. Each reports through its own callback.
            if (args.Length == 3)
            {            
                string lbName = WSLeague.pDailyLeaderboard;
                if (args [1] == "w")
                {
                    lbName = WSLeague.pWeeklyLeaderboard;
                }
                UiConsole.WriteLine("Adding " + args [2] + " to blackList of " + lbName);
                WSLeague.AddToBlackList(OnAddedToBlacklist, lbName, args [2]);
            }
            else
            {
                UiConsole.WriteLine("Error: enter leaderboard name & uuid. \nUsage : lb ban D/W uuid");
            }
        }
        else if (args [0] == "unban")
        {            
            if (args.Length == 3)
            {            
                string lbName = WSLeague.pDailyLeaderboard;
                if (args [1] == "w")
                {
                    lbName = WSLeague.pWeeklyLeaderboard;
                }
                UiConsole.WriteLine("Removing " + args [2] + " from blackList of " + lbName);
                WSLeague.RemoveFromBlackList(OnRemovedFromBlacklist, lbName, args [2]);
            }
            else
            {
                UiConsole.WriteLine("Error: enter leaderboard name & uuid. \nUsage : lb unban D/W uuid");
            }
        }
        else if (args [0] == "lw" || args [0] == "lastweek")
        {
            if (args.Length == 2)
            {            
                string lbName = WSLeague.pDailyLeaderboard;
                if (args [1] == "w")
                {
                    lbName = WSLeague.pWeeklyLeaderboard;
                }
                UiConsole.WriteLine("Removing current player from global leaderboard : " + lbName);
                // Sends the local UUID with the request; the callback saves the response to
                // LastWeek.txt.
                WSLeague.GetLastWeekWinners(OnGetLastWeekWinners, lbName, Utilities.GetUUID());
            }
            else
            {
                UiConsole.WriteLine("Error: enter leaderboard name from which to get last week winners. \nUsage : lb lw D/W");
            }
        }
        else if (args [0] == "rstzonelb") 
        {
            // Reads no further arguments, and its result goes only to the Unity log, not the
            // console.
            WSLeague.ResetZonedLB(OnZoneLbReset);
        }
        // Reached after every branch that does not throw, including unrecognised subcommands.
        return true;
    }

    /// <summary>
    /// Like most callbacks here, acts only on COMPLETE; any other event is ignored without output.
    /// </summary>
    void OnRemovedFromBlacklist(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            Debug.LogError("OnRemovedFromBlacklist result : " + inData);
            UiConsole.WriteLine("OnRemovedFromBlacklist result : " + inData);
        }
    }

    void OnAddedToBlacklist(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            Debug.LogError("OnAddedToBlacklist result : " + inData);
            UiConsole.WriteLine("OnAddedToBlacklist result : " + inData);
        }
    }

    /// <summary>
    /// Shared by the zone and glb forms of post.
    /// </summary>
    void OnPostToGlobalLeaderboard(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            Debug.LogError("Post to global leaderbord result : " + inData);
            UiConsole.WriteLine("Post to global leaderbord result : " + inData);
        }
    }

    /// <summary>
    /// Saves the raw response to MyRank.txt before logging and printing it; unlike the list
    /// callbacks, it does not deserialize.
    /// </summary>
    void OnGetGlobalLeaderboard(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            FileUtilities.WriteToFile("MyRank.txt", inData, false);
            Debug.LogError("Get Leaderboard result : " + inData);
            UiConsole.WriteLine("Get Leaderboard result : " + inData);
        }
    }

    /// <summary>
    /// Output goes to Leaders.txt and the Unity log only; nothing is printed to the console. The
    /// response is parsed as a JSON array of LBEntry objects.
    /// </summary>
    void OnGetGlobalLeaderboardLeaders(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            FileUtilities.WriteToFile("Leaders.txt", inData, false);
            Debug.LogError("Get Leaderboard leaders result : " + inData);
            List<LBEntry> entries = JsonReader.Deserialize<List<LBEntry>>(inData);
            Debug.LogError("Total leaderboard entries : " + entries.Count);
        }
    }

    void OnGetNearbyPlayers(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            FileUtilities.WriteToFile("NearByPlayers.txt", inData, false);
            Debug.LogError("OnGetNearbyPlayers result : " + inData);
            UiConsole.WriteLine("OnGetNearbyPlayers result : " + inData);
            // Parsing comes after saving and printing, so the file and console output do not
            // depend on the response being readable as LBEntry records.
            List<LBEntry> entries = JsonReader.Deserialize<List<LBEntry>>(inData);
            Debug.LogError("Total nearby players : " + entries.Count);
        }
    }

    /// <summary>
    /// Same sequence as OnGetNearbyPlayers, saving to Friends.txt instead.
    /// </summary>
    void OnGetFriendsGlobalLeaderboard(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            FileUtilities.WriteToFile("Friends.txt", inData, false);
            Debug.LogError("GetFriendsGlobalLeaderboard result : " + inData);
            UiConsole.WriteLine("GetFriendsGlobalLeaderboard result : " + inData);
            List<LBEntry> entries = JsonReader.Deserialize<List<LBEntry>>(inData);
            Debug.LogError("Total friends in global LB : " + entries.Count);
        }
    }

    void OnDeleteLeaderboard(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            Debug.LogError("OnDeleteLeaderboard result : " + inData);
            UiConsole.WriteLine("OnDeleteLeaderboard result : " + inData);
        }
    }

    /// <summary>
    /// Shared by remove, rm, kick and rmzone, so all of them report with the same prefix.
    /// </summary>
    void OnRemoveUserFromleaderboard(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            Debug.LogError("OnRemoveUserFromleaderboard result : " + inData);
            UiConsole.WriteLine("OnRemoveUserFromleaderboard result : " + inData);
        }
    }

    void OnGetLastWeekWinners(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            FileUtilities.WriteToFile("LastWeek.txt", inData, false);
            Debug.LogError("OnGetLastWeekWinners result : " + inData);
            UiConsole.WriteLine("OnGetLastWeekWinners result : " + inData);

            // The file and console receive the response unchanged; only the copy to be parsed is
            // edited. Dropping a quote right before '{' and right after '}' lets objects that
            // arrive wrapped as quoted values be read as inline objects in the LBEntry array.
            inData = inData.Replace("\"{", "{");
            inData = inData.Replace("}\"", "}");
            List<LBEntry> entries = JsonReader.Deserialize<List<LBEntry>>(inData);
            Debug.LogError("Total winners last week : " + entries.Count);
        }
    }

    /// <summary>
    /// The only callback that also reports ERROR; both outcomes go to Debug.Log rather than the
    /// console.
    /// </summary>
    void OnZoneLbReset(WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == WebServiceEvent.COMPLETE)
        {
            Debug.Log("Zone LB Reset is completed");
        }
        else if (inEvent == WebServiceEvent.ERROR)
        {
            Debug.Log(" Zone LB Reset failed");
        }
    }
}
