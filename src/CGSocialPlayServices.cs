/*
 * Wraps Google Play Games behind Unity's Social API, so that achievements and leaderboards can be
 * reported and shown. Activate must run first: it builds a client configuration with saved games,
 * initializes the Play Games platform with it and makes that platform active, which routes the
 * later Social calls to Play Games. Each reporting method acts only when the local user is already
 * authenticated and otherwise just logs. The two UI methods instead call Authenticate and open the
 * UI from its callback when sign-in succeeds. Report results arrive asynchronously and are only
 * logged.
 */
using System;
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using SelneRa;

/// <summary>
/// Represents social play services where users can authenticate play services and accomplish achievements
/// </summary>
public class CGSocialPlayServices
{
    static Action<bool> AuthenticateCallback;
    static Action<bool> RevealAchievementCallback;
    static Action<bool> PostAchievementCallback;
    static Action<bool> IncrimentAchieveCallback;
    static Action<bool> LeaderboardScoreCallback;


    public static void Activate()
    {
        // Saved games must be enabled in this configuration, before the platform is initialized
        // with it.
        var config = new PlayGamesClientConfiguration.Builder()
        .EnableSavedGames()
        .Build();

        // Initializing before Activate ensures the platform instance is created with this
        // configuration.
        PlayGamesPlatform.InitializeInstance(config);

        // After this, Social.Active is the Play Games platform, so Social.localUser and
        // Social.Report* below act on Google Play Games.
        PlayGamesPlatform.Activate();

    }


    /// <summary>
    /// Authenticates user with google play games
    /// </summary>
    /// <param name="onAuthenticateCallback">On authenticate is it's success</param>
    public static void Authenticate(Action<bool> onAuthenticateCallback)
    {
        // If the user is already signed in, nothing happens and the callback is never invoked, so
        // callers must not rely on it firing.
        if (!Social.localUser.authenticated)
        {
            Social.localUser.Authenticate((bool success) =>
            {
                // A null callback is allowed; the result is still logged.
                if (onAuthenticateCallback != null)
                {
                    onAuthenticateCallback(success);
                }
                CGDebug.Log("##### Google play authentication callback, is success?" + success, CGDebug.Mask.Achievements);

            });
        }
    }



    /// <summary>
    /// Displaying achievement ui of google play games
    /// </summary>
    public static void ShowAchievementsUI()
    {
        if (Social.localUser.authenticated)
        {
            Social.ShowAchievementsUI();
        }
        else
        {
            CGDebug.Log("User is not authenticated to display achievement ui");
            // On failure the UI is simply not shown.
            Authenticate((bool success) =>
            {
                if (success)
                {
                    Social.ShowAchievementsUI();
                }
            });
        }
    }

    /// <summary>
    /// Reveal the hidden achievement
    /// </summary>
    /// <param name="achievementId">achievement id</param>
    public static void RevealAchievement(string achievementId)
    {
        if (Social.localUser.authenticated)
        {
            CGDebug.Log("Reveal the achievement " + achievementId, CGDebug.Mask.Achievements);
            // Reporting a progress of 0.0 reveals a hidden achievement without adding progress.
            Social.ReportProgress(achievementId, 0.0f, (bool success) =>
            {
                CGDebug.Log("Achievement reveal callback, is success? " + success, CGDebug.Mask.Achievements);
            });
        }
        else
        {
            CGDebug.Log("User not yet authunticated to set the achievement", CGDebug.Mask.Achievements);
        }
    }


    /// <summary>
    /// Reports the achievement progress
    /// </summary>
    /// <param name="achievementId">Achievement identifier.</param>
    /// <param name="progress">Progress.</param>
    public static void ReportAchievementProgress(string achievementId, float progress)
    {
        if (Social.localUser.authenticated)
        {
            CGDebug.Log("Posting the achievement " + achievementId + "\tby progress " + progress, CGDebug.Mask.Achievements);
            // The progress value is passed through unchanged; with Play Games, 100.0 unlocks a
            // standard achievement.
            Social.ReportProgress(achievementId, progress, (bool success) =>
            {
                CGDebug.Log("Achievement post callback, is success? " + success, CGDebug.Mask.Achievements);
            });
        }
        else
        {
            CGDebug.Log("User not yet authunticated to set the achievement", CGDebug.Mask.Achievements);
        }

    }



    /// <summary>
    /// Reports the achievement progress by step count.
    /// </summary>
    /// <param name="achievementId">Achievement identifier.</param>
    /// <param name="steps">Steps.</param>
    public static void ReportAchievementProgressSteps(string achievementId, int steps)
    {
        // Uses the Play Games instance directly because step increments exist only in its API. For
        // example, an achievement at 3 of 10 steps reported with steps = 2 moves to 5 of 10.
        if (PlayGamesPlatform.Instance.localUser.authenticated)
        {
            CGDebug.Log("Posting the achievement " + achievementId + "\tby steps " + steps, CGDebug.Mask.Achievements);
            PlayGamesPlatform.Instance.IncrementAchievement(achievementId, steps, (bool success) =>
            {
                CGDebug.Log("Achievement post callback, is success? " + success, CGDebug.Mask.Achievements);
            });
        }
        else
        {
            // Logged through Unity's Debug rather than CGDebug, so no mask applies to this
            // message.
            Debug.Log("User not yet authunticated to set the achievement");
        }

    }




    /// <summary>
    /// Displays the leaderboard ui, all leaderboards when no id is given.
    /// </summary>
    /// <param name="leaderboardID">Leader board identifier.</param>
    public static void ShowLeaderboardUI(string leaderboardID = "")
    {
        if (Social.localUser.authenticated)
        {
            // The default "" and null both select the list of all leaderboards.
            if (string.IsNullOrEmpty(leaderboardID))
            {
                CGDebug.Log("Displaying all leaderboard",CGDebug.Mask.Achievements);
                Social.ShowLeaderboardUI();
            }
            else
            {
                CGDebug.Log("Displaying the leaderboard " + leaderboardID, CGDebug.Mask.Achievements);
                // A single board needs the Play Games call, because Social.ShowLeaderboardUI takes
                // no identifier.
                PlayGamesPlatform.Instance.ShowLeaderboardUI(leaderboardID);
            }
        }
        else
        {
            CGDebug.Log("User is not authenticated to display Leaderboard ui");
            // After sign-in, the same choice between all boards and one board is repeated, without
            // logging.
            Authenticate((bool success) =>
            {
                if (success)
                {
                    if (string.IsNullOrEmpty(leaderboardID))
                    {
                        Social.ShowLeaderboardUI();
                    }
                    else
                    {
                        PlayGamesPlatform.Instance.ShowLeaderboardUI(leaderboardID);
                    }
                }

            });
        }
    }

    /// <summary>
    /// Posts the leadboard score.
    /// </summary>
    /// <param name="leaderBoardId">Leader board identifier.</param>
    /// <param name="score">Score.</param>
    public static void PostLeadboardScore(string leaderBoardId, int score)
    {
        if (Social.localUser.authenticated)
        {
            CGDebug.Log("Posting the score " + score + " to leaderboard " + leaderBoardId, CGDebug.Mask.Achievements);
            // The int score is widened to the long that ReportScore takes.
            Social.ReportScore(score, leaderBoardId, (bool success) =>
            {
                CGDebug.Log("Leaderboard score post callback, is success? " + success, CGDebug.Mask.Achievements);
            });
        }
        else
        {
            CGDebug.Log("User not yet authunticated to post the score to leaderboard" + leaderBoardId, CGDebug.Mask.Achievements);
        }
    }

}
