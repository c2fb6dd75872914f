using System;
using System.IO;
using SelneRa;
using UnityEngine;
using Xunit;

// Locker room, custom jersey, avatar and profile picture: the player's taps from the main menu.
public class LockerRoomTests : HostTest
{
	public override void Dispose()
	{
		GameHost.Stop();
		Facebook.Unity.FB.LogOut();
		base.Dispose();
	}

	void StartAtMainMenu()
	{
		GameHost.Start(mDataPath);
		Assert.True(GameHost.RunUntilState("MainMenu", 3000));
	}

	static void Tap(string nameOrText, float waitSeconds = 0f)
	{
		Assert.True(PlayerCommands.Tap(nameOrText), nameOrText);
		PlayerCommands.Wait(waitSeconds);
	}

	[Fact]
	public void EquippedArticleAndJerseyColourNameAndNumberAreSavedAndWornAfterARestart()
	{
		StartAtMainMenu();
		Tap("_LockerRoomButton", 2f);
		Tap("Red");
		Assert.Equal(CustomJerseyColor.RED, UserData.pInstance.JerseyColor);
		// Each field typed and left by the keyboard's Done.
		Assert.True(PlayerCommands.Type("Name", "ZED") && PlayerCommands.Submit("Name"));
		Assert.True(PlayerCommands.Type("Number", "7") && PlayerCommands.Submit("Number"));
		// Straight on, the player tries the female model, opens the shirts and goes back to the male one:
		// while each shirt loads, the jersey keeps the colour on its name and number.
		Tap("Female");
		Tap("ShirtTab");
		Tap("Male");
		JerseyLogic shirtText = Singleton<JerseyManager>.Instance.jerseyLogic;
		Assert.False(EngineLoop.RunUntil(() => shirtText.jerseyNameLabel.text != "[bb2007]ZED" || shirtText.jerseyNumberLabel.text != "[bb2007]7", 90),
			shirtText.jerseyNameLabel.text + " | " + shirtText.jerseyNumberLabel.text);
		Tap("SkinTab", 1f);
		Tap("DARK");
		Assert.Equal("skinDark", UserData.pInstance.GetCustomizationName("SkinKey"));

		StartAtMainMenu();
		Assert.Equal("skinDark", Mannequin.Instance.skin.ID);
		JerseyLogic jersey = Singleton<JerseyManager>.Instance.jerseyLogic;
		Assert.True(EngineLoop.RunUntil(() => jersey.jerseyNumberLabel.text == "[bb2007]7", 100));
		Assert.Equal("[bb2007]ZED", jersey.jerseyNameLabel.text);
	}

	[Fact]
	public void BallButtonShowsTheBallInUseInTheShopAndBackReturnsToTheLockerRoom()
	{
		StartAtMainMenu();
		Tap("_LockerRoomButton", 2f);
		Tap("BallButton", 2f);
		Assert.Contains("CLASSIC | In use", PlayerCommands.Screen());
		Tap("UiShop/Back", 2f);
		Assert.True(UnityEngine.Object.FindObjectOfType<LockerRoomPanel>().isShown);
	}

	[Fact]
	public void ChosenProfilePictureSourceIsSaved()
	{
		StartAtMainMenu();
		Tap("_ProfilPic", 1f);
		Tap("FacebookButton", 1f);
		Tap("_OkayButtonUI");
		Tap("ProfilePicture", 1f);
		Tap("FacebookPicture", 1f);
		Tap("_OkayButtonUI");

		Assert.False(UserData.pInstance.UseAvatarPic);
		Assert.Contains("\"UseAvatarPic\":false", PlayerPrefs.GetString(UserData.PREFS_KEY));
	}

	[Fact]
	public void OutfitPurchaseSpendsItsPriceAndOwnsItsArticlesAndIsRefusedWithoutTheBalance()
	{
		StartAtMainMenu();
		UserData.pInstance.AddSoftCurrency(100);
		Tap("_LockerRoomButton", 2f);
		Tap("OutfitsTab", 1f);
		Tap("BLUE");
		Tap("BuyButton");
		Assert.Equal(0, UserData.pInstance.SoftCurrency);
		Assert.True(UserData.pInstance.IsItemOwned("ShirtBlue"));
		Assert.Equal("ShirtBlue", UserData.pInstance.GetCustomizationName("ShirtKey"));

		// The Brazil outfit costs 25 gold, and the player has none.
		Tap("BRAZIL");
		Tap("BuyButton");
		Assert.Equal(0, UserData.pInstance.HardCurrency);
		Assert.False(UserData.pInstance.IsItemOwned("ShirtBrazil"));
		Assert.Equal("ShirtBlue", UserData.pInstance.GetCustomizationName("ShirtKey"));
	}
}
