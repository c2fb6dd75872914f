// Stand-in for the Unity engine: Social and UnityEngine.SocialPlatforms. The built-in platform has no service behind it:
// the local user never signs in and reports call back false.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ReportScore(long score, string board, Action<bool> callback);
		void ShowAchievementsUI();
		void ShowLeaderboardUI();
	}

	public class LocalUser : ILocalUser
	{
		public bool authenticated { get { return false; } }

		/// <summary>
		/// Always answers false, whereas Unity's built-in local platform signs a placeholder user
		/// in and calls back true, so code gated on sign-in never runs here.
		/// </summary>
		public void Authenticate(Action<bool> callback)
		{
			if (callback != null)
			{
				callback(false);
			}
		}
	}

	public class Local : ISocialPlatform
	{
		private readonly LocalUser m_LocalUser = new LocalUser();

		public ILocalUser localUser { get { return m_LocalUser; } }

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (callback != null)
			{
				callback(false);
			}
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (callback != null)
			{
				callback(false);
			}
		}

		public void ShowAchievementsUI()
		{
		}

		public void ShowLeaderboardUI()
		{
		}
	}
}

namespace UnityEngine
{
	public static class Social
	{
		private static ISocialPlatform s_Active;

		// The platform calls go to; a plugin (e.g. Play Games) replaces it when activated.
		public static ISocialPlatform Active
		{
			get
			{
				if (s_Active == null)
				{
					s_Active = new Local();
				}
				return s_Active;
			}
			set { s_Active = value; }
		}

		public static ILocalUser localUser { get { return Active.localUser; } }

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Active.ReportProgress(achievementID, progress, callback);
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			Active.ReportScore(score, board, callback);
		}

		public static void ShowAchievementsUI()
		{
			Active.ShowAchievementsUI();
		}

		public static void ShowLeaderboardUI()
		{
			Active.ShowLeaderboardUI();
		}
	}
}
