using System;
using System.IO;
using System.Linq;
using SelneRa;
using SelneRa.Gameplay.Achievements;
using UnityEngine;
using Xunit;

// Leaderboards and leagues, player profile, friends, gifts, achievements: two players' devices against one game server, the player's taps
// on the panels the game loads.
public class SocialTests : HostTest
{
	readonly string mOtherPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

	public override void Dispose()
	{
		Facebook.Unity.FB.LogOut();
		base.Dispose();
		try { Directory.Delete(mOtherPath, true); } catch (IOException) { }
	}

	string mOther;
	string mOtherCode;

	// The other player's device starts the server; the player's own device follows against it.
	void StartOtherThenPlayer()
	{
		GameHost.Start(mOtherPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		mOther = UserData.pInstance.UUID;
		mOtherCode = UserData.pInstance.BuddyCode;
		SwitchTo(mDataPath);
	}

	static void SwitchTo(string dataPath)
	{
		GameHost.StartOtherPlayer(dataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
	}

	// Runs a web call to its answer.
	static string Call(Action<WebServiceEventHandler> call)
	{
		string answer = null;
		call((inEvent, inData, inUserData) => { if (inEvent != WebServiceEvent.PROGRESS) answer = inEvent + ":" + inData; });
		Assert.True(EngineLoop.RunUntil(() => answer != null, 300));
		return answer;
	}

	// The player's weekly zone score, as tournaments post it (the week's running total).
	static void PostScore(long weekly)
	{
		Call(h => WSLeague.PostToZonedLeaderboard(h, WSLeague.pWeeklyLeaderboard, weekly, UserData.pInstance.Zone));
	}

	// The other player accepts the player's friend request (as the request's notification does).
	void BecomeFriends()
	{
		Assert.Equal("COMPLETE:true", Call(h => WSBuddySystem.SendBuddyRequest(h, mOtherCode)));
		string player = UserData.pInstance.UUID;
		SwitchTo(mOtherPath);
		Assert.Equal("COMPLETE:true", Call(h => WSBuddySystem.AcceptBuddyRequests(h, "[\"" + player + "\"]")));
		SwitchTo(mDataPath);
	}

	// The rows a leaderboard tab shows, top first: "rank name score".
	static string[] Rows(string tab)
	{
		Transform grid = GameObject.Find(tab).transform.Find("Menu/Grid");
		return Enumerable.Range(0, grid.childCount).Select(i => grid.GetChild(i).GetComponent<UiMyLeagueItem>())
			.Where(item => item._LBContainer.activeSelf).Select(item => item._Rank.text + " " + item._Name.text + " " + item._TotalWinnings.text).ToArray();
	}

	[Fact]
	public void PostedScoresComeBackRankedInTheZoneFriendsAndGlobalBoards()
	{
		StartOtherThenPlayer();
		SwitchTo(mOtherPath);
		PostScore(300);
		string otherName = UserData.GetName();
		SwitchTo(mDataPath);
		// A week won with 500, the next week's start (the league results post 0) and its first 50.
		PostScore(500);
		PostScore(0);
		PostScore(50);
		BecomeFriends();

		Assert.True(PlayerCommands.Tap("_LeaderboardButton"));
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("MyLeague") != null && Rows("MyLeague").Length == 2, 300));
		Assert.Equal(new[] { "1 " + otherName + " 300", "2 You 50" }, Rows("MyLeague"));

		// The all-time boards add up the weeks.
		Assert.True(PlayerCommands.Tap("FriendsTab"));
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("FriendsLeague") != null && Rows("FriendsLeague").Length == 2, 300));
		Assert.Equal(new[] { "1 You 550", "2 " + otherName + " 300" }, Rows("FriendsLeague"));
		Assert.False(GameObject.Find("FriendsLeague").transform.Find("NoFriends").gameObject.activeSelf);

		Assert.True(PlayerCommands.Tap("GlobalTab"));
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("GlobalLeague") != null && Rows("GlobalLeague").Length == 2, 300));
		Assert.Equal(new[] { "1 You 550", "2 " + otherName + " 300" }, Rows("GlobalLeague"));
	}

	// The server keeps its boards: the next launch's new server still ranks the player.
	[Fact]
	public void AReturningPlayerFindsTheLeagueScoreOfAnEarlierLaunch()
	{
		StartOnMainMenu();
		PostScore(500);

		StartOnMainMenu();
		Assert.True(PlayerCommands.Tap("_LeaderboardButton"));
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("MyLeague") != null && Rows("MyLeague").Length == 1, 300));
		Assert.Equal(new[] { "1 You 500" }, Rows("MyLeague"));
	}

	// Settings' Facebook button links the account to the Facebook user, whose name the profile shows; on
	// another device logged in with Facebook the server restores that save.
	[Fact]
	public void AFacebookLoginKeepsTheFacebookAccountAndRestoresItOnAnotherDevice()
	{
		StartOnMainMenu();
		string code = UserData.pInstance.BuddyCode;
		Assert.True(PlayerCommands.Tap("_Settings"));
		Assert.True(PlayerCommands.Tap("Facebook"));
		Assert.True(EngineLoop.RunUntil(() => PlayerCommands.Screen().Contains("You are now connected to Facebook."), 300));
		Assert.Equal(Facebook.Unity.AccessToken.CurrentAccessToken.UserId, UserData.pInstance.FBID);
		Assert.True(PlayerCommands.Tap("_OkayButtonUI"));
		Assert.True(PlayerCommands.Tap("SettingsPanel/Close"));
		Assert.True(PlayerCommands.Tap("_ProfilPic"));
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("UiProfile") != null, 300));
		Assert.Contains("My Profile | Test User |", PlayerCommands.Screen());

		SwitchTo(mOtherPath);
		Assert.Equal(code, UserData.pInstance.BuddyCode);
		Assert.Equal(Facebook.Unity.AccessToken.CurrentAccessToken.UserId, UserData.pInstance.FBID);
	}

	// The Facebook login is kept on the device, so the next start logs in with Facebook and syncs: the profile shows
	// the Facebook user.
	[Fact]
	public void AFacebookLoginIsKeptForTheNextStart()
	{
		StartOnMainMenu();
		Assert.True(PlayerCommands.Tap("_Settings"));
		Assert.True(PlayerCommands.Tap("Facebook"));
		Assert.True(EngineLoop.RunUntil(() => PlayerCommands.Screen().Contains("You are now connected to Facebook."), 300));

		StartOnMainMenu();
		Assert.True(EngineLoop.RunUntil(() => PlayerCommands.Screen().Contains("You are now connected to Facebook."), 300));
		Assert.True(PlayerCommands.Tap("_OkayButtonUI"));
		Assert.True(PlayerCommands.Tap("_ProfilPic"));
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("UiProfile") != null, 300));
		Assert.Contains("My Profile | Test User |", PlayerCommands.Screen());
	}

	// My league's View lists the five leagues, the player's own marked.
	[Fact]
	public void MyLeaguesViewListsTheLeagues()
	{
		StartOnMainMenu();
		Assert.True(PlayerCommands.Tap("_LeaderboardButton"));
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("MyLeague") != null, 300));
		PlayerCommands.Wait(1);
		Tap("View");
		Assert.Contains("LEGEND | PRO | AMATEUR | NOVICE | BEGINNER | YOU | CLOSE", PlayerCommands.Screen());
	}

	// The profile's tabs are one group: the tab tapped turns the one before it off, so the stats are of its mode.
	[Fact]
	public void ProfileTabsShowOneModeAtATime()
	{
		StartOnMainMenu();
		Tap("_ProfilPic", "Global", "VsFriends");
		UiProfile profile = UnityEngine.Object.FindObjectOfType<UiProfile>();
		Assert.False(profile._Global.value);
		Assert.True(profile._VsFriends.value);
	}

	// After a match the league snapshot shows when the player's weekly zone rank has climbed (as the stage
	// selection's bag progress checks it): the rows around the player, the player's old and new rank.
	[Fact]
	public void AClimbInTheZoneRankShowsTheLeagueSnapshotOnce()
	{
		StartOnMainMenu();
		PostScore(500);
		UiLeaderboard.CheckPlayerRankedUpOrNot();
		Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<UiLBProgressPopupItem>() != null, 300));
		UiLBProgressPopupItem row = UnityEngine.Object.FindObjectOfType<UiLBProgressPopupItem>();
		Assert.Equal(new[] { "1", "--", "You", "500" }, new[] { row._NewRank.text, row._Rank.text, row._Name.text, row._Score.text });
		Assert.Contains("My league", PlayerCommands.Screen());

		Assert.True(PlayerCommands.Tap("Continue"));
		Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<UiLBProgressPopup>() == null, 300));
		Assert.Equal(1, PlayerPrefs.GetInt(UiLeaderboard.PlayerLBRankKey));
		PlayerCommands.Wait(2);
		UiLeaderboard.CheckPlayerRankedUpOrNot();
		Assert.False(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<UiLBProgressPopup>() != null, 300));
	}

	// The friends' results per level (the post-match friends list, the career map's friend pictures) load once
	// Facebook gives the player's info; here the player connects from the career HUD's gifts button.
	[Fact]
	public void AfterFacebookLoginTheLevelLeaderboardHoldsTheFriendsResults()
	{
		StartOtherThenPlayer();
		SwitchTo(mOtherPath);
		// The other player has won the first two levels, as a won stage saves them (OfflineServerCalculations).
		UserData.pInstance.pCareerProgress = new System.Collections.Generic.List<MatchInfo> { new MatchInfo { index = 0, highScore = 900 }, new MatchInfo { index = 1, highScore = 700 } };
		UserData.Save();
		SwitchTo(mDataPath);
		BecomeFriends();

		Assert.True(PlayerCommands.Tap("_CareerButton"));
		PlayerCommands.Wait(2);
		PlayerCommands.Tap("Later");
		Assert.True(PlayerCommands.Tap("_GiftsBtn"));
		PlayerCommands.Wait(1);
		Assert.True(PlayerCommands.Tap("ConnectButton"));
		LeaderboardVO level2 = null;
		Assert.True(EngineLoop.RunUntil(() => { LeaderboardManager.LoadLeaderboard(1, lb => level2 = lb); return level2 != null && level2.leaders.Exists(l => l.facebookId == mOther); }, 300));
		Assert.Equal(700, level2.leaders.Find(l => l.facebookId == mOther).highScore);
	}

	// The week's league results come as the server's league award at start, shown once and taken from the server.
	[Fact]
	public void ALeagueAwardAtStartShowsTheWeeksResultsOnce()
	{
		StartOnMainMenu();
		string adminPath = Environment.GetEnvironmentVariable(GameServer.Server.AdminVariable);
		Action<string, string> award = (type, zone) =>
		{
			var admin = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(adminPath));
			((Newtonsoft.Json.Linq.JArray)admin["awards"]).Add(new Newtonsoft.Json.Linq.JObject { ["uuid"] = Utilities.GetUUID(), ["rewardID"] = "league-" + zone, ["rewardName"] = "LeagueReward", ["rewardsType"] = type, ["Zone"] = zone, ["rank"] = 1 });
			File.WriteAllText(adminPath, admin.ToString());
		};
		award("None", "Beginner");
		StartOnMainMenu();
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("Panel-LeagueResultsScreen") != null, 300));
		Assert.True(GameObject.Find("Panel-LeagueResultsScreen/NoPromotion").activeSelf);
		Tap("Panel-LeagueResultsScreen/NoPromotion/Continue");
		Assert.Null(GameObject.Find("Panel-LeagueResultsScreen"));
		Assert.DoesNotContain("league-Beginner", File.ReadAllText(adminPath));

		// A promotion's Collect opens its bag, then the leagues show; the player is in the new zone.
		award("Rare", "Legend");
		StartOnMainMenu();
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("Panel-LeagueResultsScreen/Promotion") != null, 300));
		Assert.Equal("Legend", UserData.pInstance.Zone);
		Tap("Panel-LeagueResultsScreen/Promotion/Collect");
		Assert.True(EngineLoop.RunUntil(() => GuiSingleton<SelneRa.SoccerHeroes.UI.Bag.UiRewardsBagScreen>.HasInstance() && GuiSingleton<SelneRa.SoccerHeroes.UI.Bag.UiRewardsBagScreen>.Instance.isShown, 300));
		PlayerCommands.Wait(1);
		for (int i = 0; i < 12 && PlayerCommands.Tap("TapArea"); i++)
			PlayerCommands.Wait(1.5f);
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("Panel-LeagueProgressionPopup") != null, 300));

		StartOnMainMenu();
		PlayerCommands.Wait(3);
		Assert.Null(GameObject.Find("Panel-LeagueResultsScreen"));
	}

	[Fact]
	public void AnotherPlayersProfileFromTheLeaderboardAddsAndReportsThePlayer()
	{
		StartOtherThenPlayer();
		SwitchTo(mOtherPath);
		PostScore(300);
		string otherName = UserData.GetName();
		SwitchTo(mDataPath);
		Assert.True(PlayerCommands.Tap("_LeaderboardButton"));
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("MyLeague") != null && Rows("MyLeague").Length > 0, 300));

		Assert.True(PlayerCommands.Tap(otherName));
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("OpponentOnly/AddFriend") != null, 300));
		string screen = PlayerCommands.Screen();
		Assert.Contains("Player Profile", screen);
		Assert.Contains(otherName, screen);
		Assert.True(PlayerCommands.Tap("AddFriend"));
		Assert.True(EngineLoop.RunUntil(() => !GameObject.Find("OpponentOnly/AddFriend").GetComponent<UIButton>().isEnabled, 300));
		Assert.True(PlayerCommands.Tap("Report"));
		Assert.True(EngineLoop.RunUntil(() => PlayerCommands.Screen().Contains(Localization.Get("report_user_success")), 300));
		// Challenge opens the friend match's arena pick against this player.
		Assert.True(PlayerCommands.Tap("Challenge"));
		Assert.True(EngineLoop.RunUntil(() => UiStageSelection.Instance != null && UiStageSelection.Instance.isShown, 300));
		Assert.Equal("ChallengeFriends", GameHost.pCurrentState);

		// The other player finds the request.
		string player = UserData.pInstance.UUID;
		SwitchTo(mOtherPath);
		Assert.Contains(player, Call(h => WSBuddySystem.GetBuddyRequests(h)));
	}

	[Fact]
	public void AFriendAddedByBuddyCodeShowsInTheFriendList()
	{
		StartOtherThenPlayer();
		Assert.True(PlayerCommands.Tap("_LeaderboardButton"));
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("MyLeague") != null, 300));
		Assert.True(PlayerCommands.Tap("FriendsTab"));
		Assert.True(PlayerCommands.Tap("AddFriends"));
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("AddFriends/Input") != null, 300));

		// An unknown code is refused.
		Assert.True(PlayerCommands.Type("Input", "NOPE1234"));
		Assert.True(PlayerCommands.Tap("Add"));
		Assert.True(EngineLoop.RunUntil(() => GuiManager.Instance.popupPanel.isShown, 300));
		Assert.Contains("No player has this buddy code.", PlayerCommands.Screen());
		Assert.True(PlayerCommands.Tap("_OkayButtonUI"));

		// The other player's code: the request waits for the other player, who accepts it.
		Assert.True(PlayerCommands.Type("Input", mOtherCode));
		Assert.True(PlayerCommands.Tap("Add"));
		Assert.True(EngineLoop.RunUntil(() => (PlayerPrefs.GetString("SentRequests") ?? "").Length > 0, 300));
		Assert.Contains("Friend request sent!", PlayerCommands.Screen());
		string player = UserData.pInstance.UUID;
		SwitchTo(mOtherPath);
		Assert.Equal("COMPLETE:true", Call(h => WSBuddySystem.AcceptBuddyRequests(h, "[\"" + player + "\"]")));

		SwitchTo(mDataPath);
		Assert.True(EngineLoop.RunUntil(() => FriendManager.pInstance.pFriends.Count == 1, 300));
		Assert.Equal(mOther, FriendManager.pInstance.pFriends[0]._UUID);
		Assert.True(FriendManager.IsFriendByBuddyCode(mOtherCode));

		// The friend's code again, and the player's own: the field's checks answer without a request.
		Tap("_LeaderboardButton", "FriendsTab", "AddFriends");
		Assert.True(PlayerCommands.Type("Input", mOtherCode));
		Tap("Add");
		Assert.Contains("This player is already your friend.", PlayerCommands.Screen());
		Tap("_OkayButtonUI");
		Assert.True(PlayerCommands.Type("Input", UserData.pInstance.BuddyCode));
		Tap("Add");
		Assert.Contains("No player has this buddy code.", PlayerCommands.Screen());
	}

	// Friends online: the notification manager's refresh asks Photon which friends are online. The friend's
	// device has closed (the player's took its place in this process), so Photon answers it offline.
	[Fact]
	public void PhotonIsAskedWhichFriendsAreOnline()
	{
		StartOtherThenPlayer();
		BecomeFriends();
		Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.Friends != null && PhotonNetwork.Friends.Any(f => f.Name == mOtherCode), 1000));
		Assert.False(PhotonNetwork.Friends.Single(f => f.Name == mOtherCode).IsOnline);
		Assert.Equal(0, FriendManager.pInstance.pOnlineFriends);
	}

	// The career map's gift button opens the gifts panel on its inbox.
	static void OpenGifts()
	{
		Assert.True(PlayerCommands.Tap("_CareerButton"));
		Assert.True(GameHost.RunUntilState("Career Map", 300));
		PlayerCommands.Wait(2);
		PlayerCommands.Tap("Later");
		Assert.True(PlayerCommands.Tap("GiftButton"));
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("Panel - Gifting/Inbox/Menu") != null && !GameObject.Find("Panel - Gifting/Inbox/Blocker").GetComponent<BoxCollider>().enabled, 300));
	}

	static InboxItem[] Inbox()
	{
		return UnityEngine.Object.FindObjectsOfType<InboxItem>().Where(i => i.gameObject.activeInHierarchy).ToArray();
	}

	[Fact]
	public void ASentGiftArrivesInTheFriendsInboxAndClaimingGrantsItOnce()
	{
		StartOtherThenPlayer();
		BecomeFriends();
		string playerName = UserData.GetName();
		OpenGifts();
		Assert.True(PlayerCommands.Tap("SendTab"));
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("SendAndRequest/Menu/Grid/0/Left/Friend/Check") != null, 300));
		Assert.True(PlayerCommands.Tap("SendAndRequest/Menu/Grid/0/Left/Friend/Check"));
		// The only friend ticked ticks Select All.
		Assert.True(GameObject.Find("SendAndRequest/Active/WithFriends/SelectAll").GetComponent<UICheckbox>().isChecked);
		Assert.True(PlayerCommands.Tap("Send"));
		Assert.True(EngineLoop.RunUntil(() => GiftsPanel.pSentGiftHistory != null && GiftsPanel.pSentGiftHistory.ContainsKey(mOther), 300));

		SwitchTo(mOtherPath);
		EnergyManager energy = EnergyManager.GetInstance();
		OpenGifts();
		Assert.Equal(playerName, Assert.Single(Inbox()).friendName.text);
		// Lives are not taken while full.
		Assert.True(PlayerCommands.Tap("Accept"));
		Assert.Contains("Your energy is already full.", PlayerCommands.Screen());
		Assert.True(PlayerCommands.Tap("_OkayButtonUI"));
		energy.LostEnergy(2);
		Assert.True(PlayerCommands.Tap("Accept"));
		Assert.Equal(4, energy.EnergyCount);
		Assert.True(EngineLoop.RunUntil(() => Inbox().Length == 0 && Call(h => WSGiftingSystem.GetGiftRequests(h)) == "COMPLETE:[]", 300));

		// Opened again, the inbox holds no gift to take twice; the player got one back.
		Assert.True(PlayerCommands.Tap("Close"));
		EngineLoop.Step(60);
		Assert.True(PlayerCommands.Tap("GiftButton"));
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("Panel - Gifting/Inbox/Active/Empty") != null, 300));
		Assert.Empty(Inbox());
		Assert.Equal(4, energy.EnergyCount);
		SwitchTo(mDataPath);
		Assert.Contains(mOther, Call(h => WSGiftingSystem.GetGiftRequests(h)));
	}

	// Select All follows the ticks: with a row of two friends, it turns on only when the second is ticked.
	[Fact]
	public void SelectAllTurnsOnWhenEverySendableFriendIsTicked()
	{
		StartOtherThenPlayer();
		// A third player asks to be the player's friend and the player accepts; with the other player, two friends fill one row.
		string playerCode = UserData.pInstance.BuddyCode;
		string thirdPath = Path.Combine(mDataPath, "friend");
		SwitchTo(thirdPath);
		string third = UserData.pInstance.UUID;
		Assert.Equal("COMPLETE:true", Call(h => WSBuddySystem.SendBuddyRequest(h, playerCode)));
		SwitchTo(mDataPath);
		Assert.Equal("COMPLETE:true", Call(h => WSBuddySystem.AcceptBuddyRequests(h, "[\"" + third + "\"]")));
		BecomeFriends();
		OpenGifts();
		Assert.True(PlayerCommands.Tap("SendTab"));
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("SendAndRequest/Menu/Grid/0/Right/Friend/Check") != null, 300));
		UICheckbox selectAll = GameObject.Find("SendAndRequest/Active/WithFriends/SelectAll").GetComponent<UICheckbox>();
		Assert.True(PlayerCommands.Tap("SendAndRequest/Menu/Grid/0/Left/Friend/Check"));
		Assert.False(selectAll.isChecked, "Select All is ticked with one of two friends ticked");
		Assert.True(PlayerCommands.Tap("SendAndRequest/Menu/Grid/0/Right/Friend/Check"));
		Assert.True(selectAll.isChecked, "Select All stays unticked with both friends ticked");
	}

	[Fact]
	public void CashSentFromTheMainMenusGiftsIsCollectedByTheFriend()
	{
		StartOtherThenPlayer();
		BecomeFriends();
		// The main menu's gifts deal in cash.
		Assert.True(PlayerCommands.Tap("_GiftsButton"));
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("Panel - Gifting/Inbox/Menu") != null && !GameObject.Find("Panel - Gifting/Inbox/Blocker").GetComponent<BoxCollider>().enabled, 300));
		Assert.True(PlayerCommands.Tap("SendTab"));
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("SendAndRequest/Menu/Grid/0/Left/Friend/Check") != null, 300));
		Assert.True(PlayerCommands.Tap("SendAndRequest/Menu/Grid/0/Left/Friend/Check"));
		Assert.True(PlayerCommands.Tap("Send"));
		Assert.True(EngineLoop.RunUntil(() => GiftsPanel.pSentGiftHistory != null && GiftsPanel.pSentGiftHistory.ContainsKey(mOther), 300));

		SwitchTo(mOtherPath);
		int cash = UserData.pInstance.SoftCurrency;
		Assert.True(PlayerCommands.Tap("_GiftsButton"));
		Assert.True(EngineLoop.RunUntil(() => Inbox().Length == 1, 300));
		Assert.True(PlayerCommands.Tap("Accept"));
		Assert.True(UserData.pInstance.SoftCurrency > cash);
	}

	// The names the Facebook invite list shows.
	static string[] Invitable(string menu)
	{
		return GameObject.Find(menu).GetComponentsInChildren<InviteFriendItem>().Where(i => i._Container.activeInHierarchy).Select(i => i._Name.text).OrderBy(n => n).ToArray();
	}

	[Fact]
	public void InvitedFacebookFriendsLeaveTheInviteListForADay()
	{
		StartOnMainMenu();
		Tap("_CareerButton", "Later", "_GiftsBtn", "ConnectButton", "_OkayButtonUI", "InviteTab");
		Assert.Equal(new[] { "Ana Lopez", "Ben Carter" }, Invitable("Invite/Active/Connected/Menu"));

		// Nobody ticked: nothing is sent.
		Tap("SendInvites");
		Assert.False(GuiManager.Instance.popupPanel.isShown);
		Tap("Invite/Active/Connected/Menu/Grid/0/Left/Friend/Check", "SendInvites");
		Assert.Contains("Your friends are invited!", PlayerCommands.Screen());
		Assert.Equal(new[] { "Ben Carter" }, Invitable("Invite/Active/Connected/Menu"));
		Tap("_OkayButtonUI");

		// Read again from Facebook (as the next connect reads it), the invited friend stays out for a day of the
		// device's clock.
		System.Threading.Thread.Sleep(1100);
		SelneRa.Facebook.FacebookManager.Instance.GetInvitableFriends();
		Assert.Equal(new[] { "Ben Carter" }, SelneRa.Facebook.FacebookManager.Instance.InvitableFriends.Select(u => u.FirstName).ToArray());

		// The send tab's invite overlay lists the same friends; closing it goes back to the gifts panel.
		Tap("SendTab", "InviteFriends");
		Assert.Equal(new[] { "Ben Carter" }, Invitable("Panel - InviteFriends(Clone)/Menu"));
		Tap("Panel - InviteFriends(Clone)/Close");
		Assert.True(GameObject.Find("Panel - Gifting(Clone)").activeInHierarchy);
	}

	// The achievements panel's row of an achievement.
	static UiAchievementItem Row(string name)
	{
		return UnityEngine.Object.FindObjectsOfType<UiAchievementItem>().Single(i => i._Name._Label.text == name);
	}

	// Google Play's screens from the settings (the fifth visit also opens the console): the first signs the player
	// in; then the console's "gpgs ach 0 1" and a stage's three new balls report to the achievements' first tiers,
	// and a tournament win's total to the leaderboard.
	[Fact]
	public void GooglePlayAchievementsAndLeaderboardsShowWhatThePlayerReported()
	{
		StartOnMainMenu();
		for (int i = 0; i < 4; i++)
			Tap("_Settings", "SettingsPanel/Close");
		var shown = new System.Collections.Generic.List<string>();
		Application.LogCallback log = (text, stack, type) => { if (text.StartsWith("Google Play")) shown.Add(text); };
		Application.logMessageReceived += log;
		Tap("_Settings", "Achievements");
		Assert.True(PlayerCommands.Type("Input", "gpgs ach 0 1"));
		Assert.True(PlayerCommands.Submit("Input"));
		CGGooglePlayAchievementManager.Instance.IncrementAchievement(GooglePlayIncrementalEnum.Perfectionist, 3);
		CGSocialPlayServices.PostLeadboardScore("LEADERBOARD_ID_PLACEHOLDER", 300);
		Tap("Achievements", "Leaderboards");
		Application.logMessageReceived -= log;

		Assert.Equal(new[] { "Google Play achievements: none",
			"Google Play achievements: achievement_big_hero_1: unlocked, achievement_perfectionist_1: 3 steps",
			"Google Play leaderboards: LEADERBOARD_ID_PLACEHOLDER: 300" }, shown);
	}

	[Fact]
	public void AchievementProgressReachesItsStepClaimingGrantsTheRewardOnceAndAClearedOneIsGone()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
		CGAchievementData reached = null;
		CGAchievementManager.OnAchievementCompleted += data => reached = data;

		// A perfect stage (PostMatchPanel) reaches Perfection's first step of 1 and starts the Perfectionist streak.
		CGAchievementManager.SetAchievement(AchievementType.Perfection, 1);
		CGAchievementManager.SetAchievement(AchievementType.Perfectionist, 1);
		Assert.Equal((int)AchievementType.Perfection, reached.id);
		Assert.Equal(1, reached.index);
		EngineLoop.Step();
		Assert.Equal("1/1", GameObject.Find("Panel - Notification-AchivementUnlocked/Count/Label").GetComponent<UILabel>().text);

		Assert.True(PlayerCommands.Tap("AchievementsButton"));
		EngineLoop.Step();
		Assert.Equal("1/1", Row("Perfection")._Progress._Label.text);
		Assert.Equal("1", GameObject.Find("Panel - Achievements/Pending/Count").GetComponent<UILabel>().text);
		Assert.True(UICamera.Click(Row("Perfection")._ClaimButton));
		Assert.Equal(100, UserData.pInstance.SoftCurrency);
		Assert.False(Row("Perfection")._ClaimButton.activeSelf);
		Assert.Equal("1/5", Row("Perfection")._Progress._Label.text);
		Assert.Equal("1;1", UserData.GetString(CGAchievementManager.AchProgressKey + (int)AchievementType.Perfection, null));
		Row("Perfection").OnClickClaim();
		Assert.Equal(100, UserData.pInstance.SoftCurrency);

		// A missed ball clears the streak (PostMatchPanel): its progress is gone.
		CGAchievementManager.ClearAchievement((int)AchievementType.Perfectionist);
		CGAchievementProgress[] running = null;
		CGAchievementManager.GetRunningAchievements(list => running = list);
		Assert.DoesNotContain(running, p => p.id == (int)AchievementType.Perfectionist);
		Assert.Contains(running, p => p.id == (int)AchievementType.Perfection && p.count == 1 && p.index == 1);
	}
}
