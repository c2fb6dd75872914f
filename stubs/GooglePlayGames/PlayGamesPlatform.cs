// Stand-in for Google Play Games (GooglePlayGames): the platform behind Social once activated, signing in only when asked.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		private static PlayGamesPlatform mInstance;
		private static PlayGamesClientConfiguration mConfiguration;
		private readonly PlayGamesLocalUser mLocalUser = new PlayGamesLocalUser();
		private readonly Dictionary<string, double> mAchievementProgress = new Dictionary<string, double>();
		private readonly Dictionary<string, int> mAchievementSteps = new Dictionary<string, int>();
		private readonly Dictionary<string, long> mScores = new Dictionary<string, long>();
		private readonly List<string> mShownUIs = new List<string>();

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

		public static PlayGamesClientConfiguration Configuration
		{
			get { return mConfiguration; }
		}

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			mConfiguration = configuration;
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

		// Progress given to ReportProgress, per achievement id (100 = unlocked).
		public IDictionary<string, double> AchievementProgress
		{
			get { return mAchievementProgress; }
		}

		// Steps given to IncrementAchievement, added up per achievement id.
		public IDictionary<string, int> AchievementSteps
		{
			get { return mAchievementSteps; }
		}

		// Best score given to ReportScore, per leaderboard id.
		public IDictionary<string, long> Scores
		{
			get { return mScores; }
		}

		// "achievements" or the leaderboard id ("" for all leaderboards), per UI shown.
		public IList<string> ShownUIs
		{
			get { return mShownUIs.AsReadOnly(); }
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			bool success = mLocalUser.authenticated;
			if (success)
			{
				double current;
				mAchievementProgress.TryGetValue(achievementID, out current);
				mAchievementProgress[achievementID] = Math.Max(current, progress);
			}
			if (callback != null)
			{
				callback(success);
			}
		}

		public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
		{
			bool success = mLocalUser.authenticated;
			if (success)
			{
				int current;
				mAchievementSteps.TryGetValue(achievementID, out current);
				mAchievementSteps[achievementID] = current + steps;
			}
			if (callback != null)
			{
				callback(success);
			}
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			bool success = mLocalUser.authenticated;
			if (success)
			{
				long best;
				if (!mScores.TryGetValue(board, out best) || score > best)
				{
					mScores[board] = score;
				}
			}
			if (callback != null)
			{
				callback(success);
			}
		}

		public void ShowAchievementsUI()
		{
			if (mLocalUser.authenticated)
			{
				mShownUIs.Add("achievements");
			}
		}

		public void ShowLeaderboardUI()
		{
			ShowLeaderboardUI(string.Empty);
		}

		public void ShowLeaderboardUI(string leaderboardId)
		{
			if (mLocalUser.authenticated)
			{
				mShownUIs.Add(leaderboardId ?? string.Empty);
			}
		}
	}

	// The signed-in player; nobody is signed in until the game calls Authenticate.
	public class PlayGamesLocalUser : ILocalUser
	{
		public bool authenticated { get; private set; }

		public bool underage
		{
			get { return false; }
		}

		public string id
		{
			get { return authenticated ? "local-player" : string.Empty; }
		}

		public string userName
		{
			get { return authenticated ? "Local Player" : string.Empty; }
		}

		public bool isFriend
		{
			get { return false; }
		}

		public UserState state
		{
			get { return authenticated ? UserState.Online : UserState.Offline; }
		}

		public IUserProfile[] friends
		{
			get { return new IUserProfile[0]; }
		}

		public void Authenticate(Action<bool> callback)
		{
			authenticated = true;
			if (callback != null)
			{
				callback(true);
			}
		}

		public void Authenticate(Action<bool, string> callback)
		{
			authenticated = true;
			if (callback != null)
			{
				callback(true, null);
			}
		}

		public void LoadFriends(Action<bool> callback)
		{
			if (callback != null)
			{
				callback(authenticated);
			}
		}
	}
}
