// Stand-in for Google Play Games (GooglePlayGames): the platform behind Social once activated, signing in only when asked.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		private static PlayGamesPlatform mInstance;
		private readonly PlayGamesLocalUser mLocalUser = new PlayGamesLocalUser();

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
			if (callback != null)
			{
				callback(mLocalUser.authenticated);
			}
		}

		public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
		{
			if (callback != null)
			{
				callback(mLocalUser.authenticated);
			}
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (callback != null)
			{
				callback(mLocalUser.authenticated);
			}
		}

		public void ShowAchievementsUI()
		{
		}

		public void ShowLeaderboardUI()
		{
		}

		public void ShowLeaderboardUI(string leaderboardId)
		{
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
