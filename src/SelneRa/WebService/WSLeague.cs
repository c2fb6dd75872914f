namespace SelneRa
{
	/// <summary>
	/// Leaderboard calls. Global boards go to ProductConfig.GlobalLeaderboard, boards split by zone to
	/// ProductConfig.ZonedLeaderboard; the field "action" names the operation. Lists come back as
	/// JSON List&lt;LBEntry&gt; (rank 1 is the best score), ranks as plain numbers ("-1" when not ranked).
	/// A member is a player id (the UUID unless given).
	/// </summary>
	public static class WSLeague
	{
		private const string DAILY_LEADERBOARD = "league_daily";
		private const string WEEKLY_LEADERBOARD = "league_weekly";
		private const string ALL_TIME_LEADERBOARD = "league_alltime";

		public static string pDailyLeaderboard
		{
			get
			{
				return DAILY_LEADERBOARD;
			}
		}

		public static string pWeeklyLeaderboard
		{
			get
			{
				return WEEKLY_LEADERBOARD;
			}
		}

		public static string pAllTimeLeaderboard
		{
			get
			{
				return ALL_TIME_LEADERBOARD;
			}
		}

		/// <summary>
		/// Posts the player's score; the board keeps the better of the old and new score.
		/// </summary>
		public static void PostToGlobalLeaderboard(WebServiceEventHandler inHandler, string inLeaderboard, long inScore, long inRoundScore, int inGoals, object inUserData = null)
		{
			WebRequest request = Create(false, "post", inHandler, inLeaderboard, inUserData);
			AddScore(request, inScore, inRoundScore, inGoals, "max");
			AddPlayer(request);
			request.Execute();
		}

		/// <summary>
		/// Posts the player's score and level count; the new score replaces the old one even when lower.
		/// </summary>
		public static void PostToGlobalLeaderboardSafeOff(WebServiceEventHandler inHandler, string inLeaderboard, long inScore, int inLevels, long inRoundScore, int inGoals, object inUserData = null)
		{
			WebRequest request = Create(false, "post", inHandler, inLeaderboard, inUserData);
			AddScore(request, inScore, inRoundScore, inGoals, "set");
			request.AddField("levels", inLevels.ToString());
			AddPlayer(request);
			request.Execute();
		}

		/// <summary>
		/// Posts a score for another member with the given name and country (test data).
		/// </summary>
		public static void PostToGlobalLeaderboardRandom(WebServiceEventHandler inHandler, string inLeaderboard, long inScore, long inRoundScore, int inGoals, string inName, string inCountry, string inMember)
		{
			WebRequest request = Create(false, "post", inHandler, inLeaderboard, null);
			AddScore(request, inScore, inRoundScore, inGoals, "max");
			request.AddField("member", inMember);
			request.AddField("name", inName);
			request.AddField("country", inCountry);
			request.Execute();
		}

		/// <summary>
		/// Sets the player's score on the zone's board (a total that may also go down).
		/// </summary>
		public static void PostToZonedLeaderboard(WebServiceEventHandler inHandler, string inLeaderboard, long inScore, string inZone, object inUserData = null)
		{
			WebRequest request = Create(true, "post", inHandler, inLeaderboard, inUserData);
			request.AddField("zone", inZone);
			request.AddField("score", inScore.ToString());
			request.AddField("mode", "set");
			AddPlayer(request);
			request.Execute();
		}

		public static void PostToZonedLeaderboardRandom(WebServiceEventHandler inHandler, string inLeaderboard, long inScore, string inName, string inCountry, string inZone, string inMember)
		{
			WebRequest request = Create(true, "post", inHandler, inLeaderboard, null);
			request.AddField("zone", inZone);
			request.AddField("score", inScore.ToString());
			request.AddField("mode", "set");
			request.AddField("member", inMember);
			request.AddField("name", inName);
			request.AddField("country", inCountry);
			request.Execute();
		}

		/// <summary>
		/// One page (100 entries, page 1 first) of the board.
		/// </summary>
		public static void GetGlobalLeaderboardLeaders(WebServiceEventHandler inHandler, string inLeaderboard, int inPage = 1, object inUserData = null)
		{
			WebRequest request = Create(false, "leaders", inHandler, inLeaderboard, inUserData);
			request.AddField("page", inPage.ToString());
			request.Execute();
		}

		public static void GetZonedLeaderboardLeaders(WebServiceEventHandler inHandler, string inLeaderboard, int inPage, string inZone, object inUserData = null)
		{
			WebRequest request = Create(true, "leaders", inHandler, inLeaderboard, inUserData);
			request.AddField("page", inPage.ToString());
			request.AddField("zone", inZone);
			request.Execute();
		}

		/// <summary>
		/// Rank of the member (the player when none is given).
		/// </summary>
		public static void GetGlobalLeaderboardRank(WebServiceEventHandler inHandler, string inLeaderboard, string inMember = null, object inUserData = null)
		{
			WebRequest request = Create(false, "rank", inHandler, inLeaderboard, inUserData);
			AddMember(request, inMember);
			request.Execute();
		}

		public static void GetZonedLeaderboardRank(WebServiceEventHandler inHandler, string inLeaderboard, string inZone, string inMember = null, object inUserData = null)
		{
			WebRequest request = Create(true, "rank", inHandler, inLeaderboard, inUserData);
			request.AddField("zone", inZone);
			AddMember(request, inMember);
			request.Execute();
		}

		/// <summary>
		/// The player and the player's friends on the board, with their board ranks.
		/// </summary>
		public static void GetFriendsGlobalLeaderboard(WebServiceEventHandler inHandler, string inLeaderboard, object inUserData = null)
		{
			Create(false, "friends", inHandler, inLeaderboard, inUserData).Execute();
		}

		/// <summary>
		/// The entries around the player's rank.
		/// </summary>
		public static void GetNearbyPlayers(WebServiceEventHandler inHandler, string inLeaderboard, object inUserData = null)
		{
			Create(false, "nearby", inHandler, inLeaderboard, inUserData).Execute();
		}

		/// <summary>
		/// The best entries of the board's previous period.
		/// </summary>
		public static void GetLastWeekWinners(WebServiceEventHandler inHandler, string inLeaderboard, object inUserData = null)
		{
			Create(false, "lastWeek", inHandler, inLeaderboard, inUserData).Execute();
		}

		public static void RemoveUserFromleaderboard(WebServiceEventHandler inHandler, string inLeaderboard, string inMember, object inUserData = null)
		{
			WebRequest request = Create(false, "remove", inHandler, inLeaderboard, inUserData);
			AddMember(request, inMember);
			request.Execute();
		}

		public static void DeleteGlobalLeaderboard(WebServiceEventHandler inHandler, string inLeaderboard, object inUserData = null)
		{
			Create(false, "delete", inHandler, inLeaderboard, inUserData).Execute();
		}

		/// <summary>
		/// A black-listed member is taken off the board and its posts are refused.
		/// </summary>
		public static void AddToBlackList(WebServiceEventHandler inHandler, string inLeaderboard, string inMember, object inUserData = null)
		{
			WebRequest request = Create(false, "blacklistAdd", inHandler, inLeaderboard, inUserData);
			AddMember(request, inMember);
			request.Execute();
		}

		public static void RemoveFromBlackList(WebServiceEventHandler inHandler, string inLeaderboard, string inMember, object inUserData = null)
		{
			WebRequest request = Create(false, "blacklistRemove", inHandler, inLeaderboard, inUserData);
			AddMember(request, inMember);
			request.Execute();
		}

		/// <summary>
		/// Ends the period of every zoned board: its order becomes last week's winners and it starts empty.
		/// </summary>
		public static void ResetZonedLB(WebServiceEventHandler inHandler, object inUserData = null)
		{
			Create(true, "resetZoned", inHandler, null, inUserData).Execute();
		}

		/// <summary>
		/// Answers "true" when the player is black-listed on any board, else "false".
		/// </summary>
		public static void IsBanned(WebServiceEventHandler inHandler, object inUserData = null)
		{
			Create(false, "isBanned", inHandler, null, inUserData).Execute();
		}

		private static WebRequest Create(bool inZoned, string inAction, WebServiceEventHandler inHandler, string inLeaderboard, object inUserData)
		{
			string url = inZoned ? WebService.GetURL(c => c.ZonedLeaderboard) : WebService.GetURL(c => c.GlobalLeaderboard);
			WebRequest request = WebService.Create(url, inHandler, inUserData);
			request.AddField("action", inAction);
			if (inLeaderboard != null)
			{
				request.AddField("lb", inLeaderboard);
			}
			return request;
		}

		private static void AddScore(WebRequest inRequest, long inScore, long inRoundScore, int inGoals, string inMode)
		{
			inRequest.AddField("score", inScore.ToString());
			inRequest.AddField("roundScore", inRoundScore.ToString());
			inRequest.AddField("goals", inGoals.ToString());
			inRequest.AddField("mode", inMode);
		}

		private static void AddMember(WebRequest inRequest, string inMember)
		{
			if (!string.IsNullOrEmpty(inMember))
			{
				inRequest.AddField("member", inMember);
			}
		}

		/// <summary>
		/// The player's name and country shown beside the score.
		/// </summary>
		private static void AddPlayer(WebRequest inRequest)
		{
			inRequest.AddField("name", UserData.GetName());
			if (UserData.pInstance != null && !string.IsNullOrEmpty(UserData.pInstance.Country))
			{
				inRequest.AddField("country", UserData.pInstance.Country);
			}
		}
	}
}
