/*
 * Plays settings, ad, sharing, version-prompt and host-gift flows from the main menu by tapping
 * named objects, then checks the state and stored preferences they leave. Tap is given object
 * names or paths and taps them in turn; PlayerCommands.Tap is called directly where a tap must
 * fail, since it returns false then. Calling StartOnMainMenu again mid-test stands for a relaunch,
 * so the second half sees only what was kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelneRa;
using UnityEngine;
using Xunit;

// Settings, ads, more games, share, version prompt, host friend: played from the main menu.
public class SettingsAndAdsTests : HostTest
{
	[Fact]
	public void SettingsMuteAndVibrationPersistAcrossARestart()
	{
		StartOnMainMenu();
		// Opens settings, goes to the audio section, turns sound and vibration off and closes the
		// panel; sound must be muted even before the relaunch.
		Tap("_Settings", "GameAudio", "Sound", "Vibration", "SettingsPanel/Close");
		Assert.True(AudioController.SoundMuted);

		// The relaunch must keep both choices and leave music alone. The checkboxes read
		// unchecked, and GetPrefBool with a default of true reads false, so the vibration key was
		// really written.
		StartOnMainMenu();
		Assert.True(AudioController.SoundMuted);
		Assert.False(AudioController.MusicMuted);
		Tap("_Settings");
		SettingsPanel settings = UnityEngine.Object.FindObjectOfType<SettingsPanel>();
		Assert.False(settings._SoundCheckbox.isChecked);
		Assert.False(settings._VibrateCheckBox.isChecked);
		Assert.False(Utilities.GetPrefBool("GamePlayVibrate", true));
	}

	[Fact]
	public void SwitchingLanguageChangesTheTextsAndIsKept()
	{
		StartOnMainMenu();
		Assert.Equal("OK", Localization.Get("ok"));
		Tap("_Settings", "Language", "Serbian");

		Assert.Equal("Serbian", Localization.language);
		Assert.Equal("U redu", Localization.Get("ok"));
		Assert.Equal("Serbian", UnityEngine.Object.FindObjectOfType<SettingsPanel>()._SelectedLanguageText._Label.text);
		Assert.Equal("Serbian", PlayerPrefs.GetString("Language"));
	}

	[Fact]
	public void RewardedVideoGrantsItsRewardUpToTheDailyCap()
	{
		StartOnMainMenu();
		Tap("_DailyRewardsButton");
		int gold = UserData.pInstance.HardCurrency;
		// GoldVideo pays the Cash reward type into HardCurrency, capped by that type's daily
		// count, and each video is confirmed with the popup's okay button. With a cap of 3 and a
		// reward of 10, gold rises by exactly 30.
		int cap = CGAdManager.GetMaxRewardsAdsPerDay(VideoRewardTypes.Cash);
		for (int i = 0; i < cap; i++)
		{
			Tap("GoldVideo", "VideoRewardPopup/btnOkay");
		}
		Assert.Equal(gold + cap * CGAdManager.GetRewardValueForType(VideoRewardTypes.Cash), UserData.pInstance.HardCurrency);

		// One tap past the cap must not open the reward popup, must show the localized limit text
		// instead and must leave gold unchanged.
		Tap("GoldVideo");
		Assert.False(GuiManager.Instance._VideoRewardPopupPanel.isShown);
		Assert.Equal(Localization.Get("video_limit_reached"), GuiManager.Instance.popupPanel.lblInfo.text);
		Assert.Equal(gold + cap * CGAdManager.GetRewardValueForType(VideoRewardTypes.Cash), UserData.pInstance.HardCurrency);

		// The cash video is capped by its own count.
		int cash = UserData.pInstance.SoftCurrency;
		// CashVideo pays the Coins type into SoftCurrency, so its cap is read for Coins, not Cash.
		int cashCap = CGAdManager.GetMaxRewardsAdsPerDay(VideoRewardTypes.Coins);
		Tap("_OkayButtonUI");
		for (int i = 0; i < cashCap; i++)
		{
			Tap("CashVideo", "VideoRewardPopup/btnOkay");
		}
		Tap("CashVideo");
		Assert.False(GuiManager.Instance._VideoRewardPopupPanel.isShown);
		Assert.Equal(cash + cashCap * CGAdManager.GetRewardValueForType(VideoRewardTypes.Coins), UserData.pInstance.SoftCurrency);

		// Closing the app keeps what the session earned.
		GameHost.Close();
		StartOnMainMenu();
		Assert.Equal(gold + cap * CGAdManager.GetRewardValueForType(VideoRewardTypes.Cash), UserData.pInstance.HardCurrency);
	}

	[Fact]
	public void CareerHudFreeVideosOpenFromTheirDrawerAndGiveTheirRewards()
	{
		StartOnMainMenu();
		Tap("_CareerButton", "Later");
		EnergyManager energy = EnergyManager.GetInstance();
		// One energy is spent first so the free-energy video has something to refill; afterwards
		// the count must be back at MaxEnergy.
		energy.LostEnergy(1);
		int cash = UserData.pInstance.SoftCurrency;

		// Closed, the drawer's videos are out of reach; its toggle opens it.
		Assert.False(PlayerCommands.Tap("_FreeEnergyButton"));
		// FreeButton opens the drawer; the energy video then refills energy and its button must
		// end disabled, while the coin video adds one Coins reward.
		Tap("FreeButton", "_FreeEnergyButton", "VideoRewardPopup/btnOkay");
		Assert.Equal(energy.MaxEnergy, energy.EnergyCount);
		Assert.False(UnityEngine.Object.FindObjectOfType<CareerMapHUD>()._FreeEnergyButton.isEnabled);
		Tap("_FreeCoinsButton", "VideoRewardPopup/btnOkay");
		Assert.Equal(cash + CGAdManager.GetRewardValueForType(VideoRewardTypes.Coins), UserData.pInstance.SoftCurrency);

		Tap("FreeButton");
		Assert.False(PlayerCommands.Tap("_FreeCashButton"));
	}

	[Fact]
	public void InterstitialsFollowFrequencyLevelAndSessionRulesAndNeverShowToPayingPlayers()
	{
		var states = new List<AdState>();
		// A launch starts the ad manager's listeners over: the ads are watched from each start on.
		Action start = () => { StartOnMainMenu(); RenbevikAdManager.OnInterstitialsClosed += s => states.Add(s); };
		// Sessions up to SessionToStartShowing (2) get none.
		start();
		// The first session's two match ends give AdFailedToLoad, then ReachedMaxLimit: the second
		// call, which Frequency alone would allow, is refused by the session rule.
		RenbevikAdManager.ShowInterstitials(AdsPlacementType.MultiplayerMatchEnd);
		RenbevikAdManager.ShowInterstitials(AdsPlacementType.MultiplayerMatchEnd);
		start();
		start();
		Tap("_CareerButton");
		// Every second match end (Frequency 2), at most three a session; a disabled placement and too few levels get none.
		for (int i = 0; i < 8; i++)
			RenbevikAdManager.ShowInterstitials(AdsPlacementType.MultiplayerMatchEnd);
		RenbevikAdManager.ShowInterstitials(AdsPlacementType.ChallengeFriends);
		Assert.True(StageManager.CurrentStageMatchInfo.Length < CGAdManager.GetMinLevelToShowInterstitials());
		RenbevikAdManager.ShowInterstitials(AdsPlacementType.LevelCompleted);
		RenbevikAdManager.ShowInterstitials(AdsPlacementType.LevelCompleted);
		// The list holds one state per call, 13 in all. The third session's eight match ends
		// alternate AdFailedToLoad and AdCloseFinish, so ads show on calls 2, 4 and 6, and call 8
		// gives ReachedMaxLimit after three shows. The disabled ChallengeFriends placement and
		// both LevelCompleted calls then give AdFailedToLoad.
		Assert.Equal(new[] { AdState.AdFailedToLoad, AdState.ReachedMaxLimit,
			AdState.AdFailedToLoad, AdState.AdCloseFinish, AdState.AdFailedToLoad, AdState.AdCloseFinish,
			AdState.AdFailedToLoad, AdState.AdCloseFinish, AdState.AdFailedToLoad, AdState.ReachedMaxLimit,
			AdState.AdFailedToLoad, AdState.AdFailedToLoad, AdState.AdFailedToLoad }, states);

		states.Clear();
		start();
		// Once a purchase is recorded, even the second match end, which Frequency would show,
		// gives AdFailedToLoad.
		UserData.AddData(UiPurchase.InAppPurchasedKey, 1);
		RenbevikAdManager.ShowInterstitials(AdsPlacementType.MultiplayerMatchEnd);
		RenbevikAdManager.ShowInterstitials(AdsPlacementType.MultiplayerMatchEnd);
		Assert.Equal(new[] { AdState.AdFailedToLoad, AdState.AdFailedToLoad }, states);
	}

	[Fact]
	public void MoreGamesListsTheGamesForThePlatform()
	{
		StartOnMainMenu();
		Tap("_CareerButton", "_MoreGamesButton");

		// The chosen item must be the Android one. The panel must list exactly the names of its
		// games that have ShowGame set, in the same order, and its first entry's button must read
		// the localized install text.
		MoreGamesItem item = MoreGamesManager.Instance.pMoreGamesItem;
		Assert.Equal(PlatformUtilities.Platform.Android, item.Platform);
		MoreGamesPanel panel = UnityEngine.Object.FindObjectOfType<MoreGamesPanel>();
		string[] listed = panel.GetComponentsInChildren<MoreGameItem>().Select(g => g._Name._Label.text).ToArray();
		Assert.Equal(item.MoreGames.Where(g => g.ShowGame).Select(g => g.Name), listed);
		Assert.Equal(Localization.Get("install"), panel.GetComponentInChildren<MoreGameItem>()._GetButton._Label.text);
	}

	[Fact]
	public void SharingTheBuddyCodeGoesToTheShareSheet()
	{
		StartOnMainMenu();
		// SharedIntents is static, so counts are taken against this baseline rather than from
		// zero.
		int shared = AndroidJavaObject.SharedIntents.Count;
		Tap("_Settings", "ShareBuddyCode");

		Assert.Equal(shared + 1, AndroidJavaObject.SharedIntents.Count);
		Assert.Contains(UserData.pInstance.BuddyCode, AndroidJavaObject.SharedIntents.Last().Get<string>("EXTRA_TEXT"));

		// The profile's share button hands on the same text.
		Tap("SettingsPanel/Close", "_ProfilPic", "PlayerOnly/ShareBuddyCode");
		Assert.Equal(shared + 2, AndroidJavaObject.SharedIntents.Count);
		Assert.Contains(UserData.pInstance.BuddyCode, AndroidJavaObject.SharedIntents.Last().Get<string>("EXTRA_TEXT"));

		// The leaderboard's WhatsApp invite gives up: that app is not on the device.
		Tap("UiProfile/Close", "_LeaderboardButton", "WhatsAppInvite");
		Assert.Equal(shared + 2, AndroidJavaObject.SharedIntents.Count);
	}

	[Fact]
	public void ForcedVersionBlocksAndOptionalOneCanBeSkippedForItsDays()
	{
		StartOnMainMenu();
		int ready = 0;
		// The callback counts how often the game is let through. For an optional update the popup
		// shows its close button and holds the callback until Later is tapped, which runs it once
		// and hides the popup.
		ProductVersionController.Init(() => ready++);
		EngineLoop.Step(2);
		UiProductVersionController popup = UnityEngine.Object.FindObjectOfType<UiProductVersionController>();
		Assert.True(popup._CloseBtn.gameObject.activeSelf);
		Assert.Equal(0, ready);
		Tap("Later");
		Assert.Equal(1, ready);
		Assert.False(popup.gameObject.activeSelf);

		// Skipped: not asked again within NotificationFrequency days.
		ProductVersionController.Init(() => ready++);
		EngineLoop.Step(2);
		Assert.Equal(2, ready);
		Assert.False(popup.gameObject.activeSelf);

		StartOnMainMenu();
		// Deleting the notification key forgets that skip, and switching Android's entry to Force
		// makes the prompt mandatory.
		PlayerPrefs.DeleteKey(ProductVersionController.NotificationKey);
		ProductConfig.pInstance.PlatformVersions.First(v => v.PlatformName == PlatformUtilities.Platform.Android).Type = VersionUpdateInfo.UpdateType.Force;
		ProductVersionController.Init(() => ready++);
		EngineLoop.Step(2);
		// The popup is looked up again after the relaunch. The forced one hides its close button
		// and never runs the callback, so ready stays at 2.
		popup = UnityEngine.Object.FindObjectOfType<UiProductVersionController>();
		Assert.False(popup._CloseBtn.gameObject.activeSelf);
		Assert.Equal(2, ready);
	}

	[Fact]
	public void HostFriendSendsItsFirstGiftAfterItsDelay()
	{
		StartOnMainMenu();
		Tap("_CareerButton");
		GiftsData energy = HostGiftingSystem.GetHostEnergyGiftData();
		Assert.Equal(GiftsData.GiftRequestType.None, energy.RequestType);
		Assert.Contains(energy.SenderName, new[] { "Emily", "Mark" });
		Assert.NotNull(HostSystem.GetHostIcon(energy.SenderName));

		// Before its delay nothing is sent; after it the gift arrives from the host.
		HostSystem.Instance.InitiateHostGifting();
		Assert.Equal(GiftsData.GiftRequestType.None, HostGiftingSystem.GetHostEnergyGiftData().RequestType);
		// Moving server time 121 minutes ahead passes the delay. The next InitiateHostGifting
		// marks both the energy and the cash gift Sent, with the host's user ID as sender.
		ServerTime.SetServerTime(ServerTime.pCurrentTime.AddMinutes(121));
		HostSystem.Instance.InitiateHostGifting();
		Assert.Equal(GiftsData.GiftRequestType.Sent, HostGiftingSystem.GetHostEnergyGiftData().RequestType);
		Assert.Equal(GiftsData.GiftRequestType.Sent, HostGiftingSystem.GetHostCashGiftData().RequestType);
		Assert.Equal(HostSystem.GetHostUserID(), HostGiftingSystem.GetHostEnergyGiftData().SenderUUID);
	}
}
