using SelneRa;
using SelneRa.SoccerHeroes.BagSlot.UI;
using SelneRa.SoccerHeroes.Gameplay.Avatar;
using UnityEngine;

/// <summary>
/// The "MainMenu" state (object "MainMenuLogic"). Entering it shows the menu background, the top
/// and bottom bars and the main menu with the player's avatar in its home pose, then lets
/// UserNotifyManager run its start-up notices. Leaving it hides the main menu; the bars stay for
/// the next screen, which shows or hides them itself.
/// </summary>
public class MainMenuLogic : StateBase
{
	protected override void Init()
	{
		base.Init();

		// Friend notices come back on in the menu; the setter needs the scene's FriendManager.
		if (FriendManager.pInstance != null)
		{
			FriendManager.pCanShowNotification = true;
		}
		// Screens that go back to the menu may have left the loading panel up.
		UiLoadingCursor.Show(false);

		if (Singleton<PlayerModelAligner>.HasInstance() && Singleton<AvatarManager>.Instance != null && AvatarManager.pCurrentPlayer != null)
		{
			Singleton<PlayerModelAligner>.Instance.SetPositionMode(PositionMode.Home);
		}

		ShowPanel(GuiSingleton<UiCommonBackground>.Instance);
		ShowPanel(GuiSingleton<UiTopBar>.Instance);
		ShowPanel(GuiSingleton<UiBottomBar>.Instance);
		ShowPanel(GuiSingleton<UiMainMenu>.Instance);
		// The bag slots sit on the main menu: the panel loads on the first entry, later entries refresh it.
		UiBagSlots.ShowUi(UiBagSlots._MainMenu);

		if (FindObjectOfType<UserNotifyManager>() != null)
		{
			UserNotifyManager.CheckForPopUps();
		}
	}

	protected override void DeInit()
	{
		base.DeInit();

		if (GuiSingleton<UiMainMenu>.HasInstance())
		{
			GuiSingleton<UiMainMenu>.Instance._ModeChangedInSession = true;
		}
		UiMainMenu.HideMainMenu(true);
		// The bag slots leave with the menu; the stage selection shows them again on its own grid.
		if (GuiSingleton<UiBagSlots>.HasInstance())
		{
			GuiSingleton<UiBagSlots>.Instance.Hide(false);
		}
	}

	private void ShowPanel(GuiPanel inPanel)
	{
		if (inPanel != null)
		{
			AddPanel(inPanel, true);
		}
	}
}
