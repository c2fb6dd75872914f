using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using SelneRa;
using SelneRa.Notifications;
using SelneRa.SoccerHeroes.BagSlot.UI;
using SelneRa.SoccerHeroes.Gameplay.Bag;
using SelneRa.SoccerHeroes.Gameplay.BagSlot;
using UnityEngine;
using Xunit;

// Local notifications and toggles, banners, returning-player and admin rewards, messages inbox.
public class NotificationTests : HostTest
{
	readonly string mAdminPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N") + "-admin.json");

	public override void Dispose()
	{
		Environment.SetEnvironmentVariable(GameServer.Server.AdminVariable, null);
		File.Delete(mAdminPath);
		base.Dispose();
		File.Delete(Path.ChangeExtension(mAdminPath, ".store.json"));
	}

	// The server's admin file for this test: its messages and awards.
	void WriteAdmin(string messages, string awards)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(mAdminPath));
		File.WriteAllText(mAdminPath, "{\"achievementConfig\": [], \"messages\": " + messages + ", \"awards\": " + awards + "}");
		Environment.SetEnvironmentVariable(GameServer.Server.AdminVariable, mAdminPath);
	}

	static T WaitFor<T>() where T : UnityEngine.Object
	{
		Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<T>() != null, 1200), typeof(T).Name + " never showed");
		PlayerCommands.Wait(1);
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	[Fact]
	public void PausingSchedulesTheRemindersAtTheirTimesAndTurningAlertsOffStopsThem()
	{
		StartOnMainMenu();
		// A won bag whose countdown the player starts, and the energy spent.
		var won = BagManager.GetMultiplayerDrop("OneVsOne", 0)._Bags.Find(b => b.ID == "Common");
		BagSlotsManager.SetBagSlot(new BagSlots.BagSlot(won.ID, won.CoolDownSec, won.Cost, won.CostDropPerHour));
		UiBagSlots.ShowUi(UiBagSlots._MainMenu);
		EngineLoop.Step(2);
		Tap("Grid/0", "Activate", "Close");
		PlayerIOManager.Energy.LostEnergy(EnergyManager.GetInstance().EnergyCount);

		EngineLoop.Pause();
		var scheduled = LocalNotificationPlugin.GetInstance().pScheduled.ToDictionary(n => n.ID, n => n.FireTimeUtc);
		Action<int, DateTime> at = (id, time) => Assert.InRange((scheduled[id] - time).TotalSeconds, -2, 2);
		at(20174, EnergyManager.GetInstance().pFullRefillTime);
		at(4000, DateTime.UtcNow + BagSlotsManager.GetBagSlotAt(0).pRemainingTime);
		at(20175, DateTime.UtcNow.AddHours(72));
		at(20176, DateTime.UtcNow.AddHours(24));
		Assert.Equal(Localization.Get("energy_full"), LocalNotificationPlugin.GetInstance().pScheduled.First(n => n.ID == 20174).Message);
		Assert.Contains("Common Bag", LocalNotificationPlugin.GetInstance().pScheduled.First(n => n.ID == 4000).Message);

		// Back in the game they are cancelled; with "Other alerts" off in the settings a pause schedules none.
		EngineLoop.Resume();
		Assert.DoesNotContain(LocalNotificationPlugin.GetInstance().pScheduled, n => scheduled.ContainsKey(n.ID) && n.ID != 9001 && n.ID != 9002);
		Tap("_Settings", "Notifications", "OtherAlerts");
		Assert.False(UserData.pInstance.LocalNotificationsEnabled);
		EngineLoop.Resume();
		EngineLoop.Pause();
		Assert.Empty(LocalNotificationPlugin.GetInstance().pScheduled);
	}

	// A won bag in its slot (as the stage selection's bag progress puts it there), opened once its cool-down is over.
	static void OpenSlotBag()
	{
		BagSlotsManager.SetBagSlot(new BagSlots.BagSlot("Common", 60, 10, 0));
		UiBagSlots.ShowUi(UiBagSlots._MainMenu);
		EngineLoop.Step(2);
		Tap("Grid/0", "Activate", "Close");
		PlayerCommands.Wait(61);
		Tap("Grid/0");
		for (int i = 0; i < 12 && SelneRa.SoccerHeroes.UI.Bag.UIBagController.pIsBagShowing && PlayerCommands.Tap("TapArea"); i++)
			PlayerCommands.Wait(1.5f);
		PlayerCommands.Wait(2);
	}

	[Fact]
	public void ABagOpenedFromItsSlotAsksForPushNotificationsUntilTheyAreOn()
	{
		StartOnMainMenu();
		EngineLoop.Step(5);
		OpenSlotBag();
		Assert.Contains("Turn on notifications", PlayerCommands.Screen());
		Tap("Enable");
		Assert.Null(GameObject.Find("Pf-PushNotificationPopup"));

		// Enabled, the next bag does not ask again.
		OpenSlotBag();
		Assert.DoesNotContain("Turn on notifications", PlayerCommands.Screen());
	}

	[Fact]
	public void AFriendRequestShowsItsBannerAndAcceptingMakesAFriend()
	{
		StartOnMainMenu();
		// Another player asks to be friends.
		using (var http = new HttpClient())
		{
			Func<string, string, string, string> post = (endpoint, uuid, data) => http.PostAsync(GameHost.pServer.BaseUrl + endpoint,
				new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("uuid", uuid), new System.Collections.Generic.KeyValuePair<string, string>("data", data) })).Result.Content.ReadAsStringAsync().Result;
			post("InitGuest", "rival", "{\"BuddyCode\": \"RIVAL1\"}");
			Assert.Equal("true", post("SendBuddyRequest", "rival", Utilities.GetUUID()));
		}

		UiFriendRequestNotification banner = WaitFor<UiFriendRequestNotification>();
		// A guest goes by the buddy code.
		Assert.Equal("Guest-RIVAL1 wants to be your friend!", banner._Text.text);
		Tap("Accept");
		PlayerCommands.Wait(1);
		Assert.True(FriendManager.IsFriendByBuddyCode("RIVAL1"));
		Assert.Null(UnityEngine.Object.FindObjectOfType<UiFriendRequestNotification>());
	}

	[Fact]
	public void AnAdminAwardIsGrantedOnlyOnceTheServerHasDeletedIt()
	{
		StartOnMainMenu();
		WriteAdmin("[]", "[{\"uuid\": \"" + Utilities.GetUUID() + "\", \"rewardID\": \"gift-1\", \"rewardName\": \"AdminToolAward\", \"rewardsType\": \"Coins\", \"rewardsValue\": 500}]");
		int cash = UserData.pInstance.SoftCurrency;

		// The second session offers it; with the server gone the deletion fails and nothing is granted.
		StartOnMainMenu();
		PlayerCommands.Wait(3);
		Assert.Equal("You received 500 Cash!", GuiManager.Instance.popupPanel.lblInfo.text);
		GameHost.Stop();
		Tap("_OkayButtonUI");
		Assert.Equal(cash, UserData.pInstance.SoftCurrency);
		Assert.Contains("gift-1", File.ReadAllText(mAdminPath));

		// Next time the server takes it back, and only then is it paid.
		StartOnMainMenu();
		PlayerCommands.Wait(3);
		Tap("_OkayButtonUI");
		Assert.Equal(cash + 500, UserData.pInstance.SoftCurrency);
		Assert.DoesNotContain("gift-1", File.ReadAllText(mAdminPath));
	}

	[Fact]
	public void AReturningPlayerIsOfferedTheComeBackRewardOfTheDaysAway()
	{
		StartOnMainMenu();
		// The second launch offers the daily reward first.
		StartOnMainMenu();
		PlayerCommands.Wait(3);
		Tap("Claim", "Close");
		int gold = UserData.pInstance.HardCurrency;

		// Three days away earn the 72-hour reward, offered on the way back.
		EngineLoop.Pause();
		EngineLoop.Resume(3 * 24 * 3600 + 60);
		PlayerCommands.Wait(3);
		Assert.Equal("Good to see you again! Here are 5 Gold for you.", GuiManager.Instance.popupPanel.lblInfo.text);
		Assert.Equal(gold, UserData.pInstance.HardCurrency);
		Tap("_OkayButtonUI");
		Assert.Equal(gold + 5, UserData.pInstance.HardCurrency);

		// Back after a few hours: nothing.
		EngineLoop.Pause();
		EngineLoop.Resume(5 * 3600);
		PlayerCommands.Wait(3);
		Assert.False(GuiManager.Instance.popupPanel.isShown);
	}

	[Fact]
	public void MessagesForThePlayersSegmentShowInTheCurrentLanguage()
	{
		WriteAdmin("[{\"id\": \"welcome\", \"_Messages\": [{\"ID\": \"Welcome!\", \"Language\": \"English\"}, {\"ID\": \"Dobrodošli!\", \"Language\": \"Serbian\"}], \"messageType\": \"Simple\", \"buttonText\": \"View\"},"
			+ " {\"id\": \"paying\", \"payingStatus\": \"Paying\", \"_Messages\": [{\"ID\": \"Thanks!\", \"Language\": \"Serbian\"}], \"messageType\": \"Simple\", \"buttonText\": \"View\"}]", "[]");
		StartOnMainMenu();
		Tap("_Settings", "Language", "Serbian", "SettingsPanel/Close");
		// The news banner of a new version opens the inbox's messages.
		Tap("_CareerButton", "Later", "UICareerHud/_BackButton");
		WaitFor<UiInboxNotification>();
		Tap("Banner");

		UiMessages messages = WaitFor<UiMessages>();
		PlayerCommands.Wait(1);
		UiMessageItem[] items = messages._Grid.GetComponentsInChildren<UiMessageItem>();
		Assert.Equal(new[] { "Dobrodošli!" }, items.Select(i => i._Message.text));
		Tap("View");
		Assert.Empty(messages._Grid.GetComponentsInChildren<UiMessageItem>());
		Assert.True(PlayerPrefs.HasKey("welcome"));
	}
}
