// Stand-in for Google Play Games (GooglePlayGames): the platform behind Social once activated, signing in only when asked.
// It keeps what a signed-in player reports (achievement progress and steps, best scores); its achievements and
// leaderboards screens log what it keeps, as the device would show it.
using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		private static PlayGamesPlatform mInstance;
		private readonly PlayGamesLocalUser mLocalUser = new PlayGamesLocalUser();
		private readonly Dictionary<string, double> mProgress = new Dictionary<string, double>();
		private readonly Dictionary<string, int> mSteps = new Dictionary<string, int>();
		private readonly Dictionary<string, long> mScores = new Dictionary<string, long>();

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (mInstance == null)
				{
					mInstance = new PlayGamesPlatform();
				}
				return mInstance;
			}
		}

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
		}

		// Makes this platform the one Social calls go to.
		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser
		{
			get { return mLocalUser; }
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (mLocalUser.authenticated)
			{
				double current;
				mProgress[achievementID] = mProgress.TryGetValue(achievementID, out current) ? Math.Max(current, progress) : progress;
			}
			if (callback != null)
			{
				callback(mLocalUser.authenticated);
			}
		}

		public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
		{
			if (mLocalUser.authenticated)
			{
				int current;
				mSteps.TryGetValue(achievementID, out current);
				mSteps[achievementID] = current + steps;
			}
			if (callback != null)
			{
				callback(mLocalUser.authenticated);
			}
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			long best;
			if (mLocalUser.authenticated && (!mScores.TryGetValue(board, out best) || score > best))
			{
				mScores[board] = score;
			}
			if (callback != null)
			{
				callback(mLocalUser.authenticated);
			}
		}

		// Each achievement reported: unlocked (100), its steps, or revealed (0).
		public void ShowAchievementsUI()
		{
			var shown = mProgress.Keys.Union(mSteps.Keys).Select(id =>
			{
				double progress;
				int steps;
				mProgress.TryGetValue(id, out progress);
				mSteps.TryGetValue(id, out steps);
				return id + ": " + (progress >= 100 ? "unlocked" : steps > 0 ? steps + " steps" : "revealed");
			});
			Debug.Log("Google Play achievements: " + (shown.Any() ? string.Join(", ", shown) : "none"));
		}

		public void ShowLeaderboardUI()
		{
			Debug.Log("Google Play leaderboards: " + (mScores.Count > 0 ? string.Join(", ", mScores.Select(s => s.Key + ": " + s.Value)) : "none"));
		}

		public void ShowLeaderboardUI(string leaderboardId)
		{
			long best;
			Debug.Log("Google Play leaderboard " + leaderboardId + ": " + (mScores.TryGetValue(leaderboardId, out best) ? best.ToString() : "no score"));
		}
	}

	// The signed-in player; nobody is signed in until the game calls Authenticate.
	public class PlayGamesLocalUser : ILocalUser
	{
		public bool authenticated { get; private set; }

		public void Authenticate(Action<bool> callback)
		{
			authenticated = true;
			if (callback != null)
			{
				callback(true);
			}
		}
	}
}
