// The start: the social part of "mainscene" as the scene holds it (the career HUD's gift button, the achievements
// panel and the main menu's button that opens it), and another player's device against the same game server, so that
// friends and gifts have a second player.
using SelneRa;
using UnityEngine;

public static partial class GameHost
{
	// The gift button on the career map's HUD, which its view wires to UICareerHud.OnClickGift.
	static void BuildSocial(GameObject panels)
	{
		UICareerHud careerHud = panels.GetComponentInChildren<UICareerHud>(true);
		Button(careerHud, "GiftButton", "OnClickGift");

		// The achievements panel, inactive until the main menu's button activates it (it reads the player's
		// progress when it wakes); its close button deactivates it.
		// It is made under the panels' root, which is still inactive, so that it does not wake before then.
		GameObject achievements = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Panel - Achievements"), panels.transform);
		achievements.name = "Panel - Achievements";
		achievements.SetActive(false);
		achievements.transform.SetParent(GuiManager.Instance._StatePanels, false);
		GameObject button = Child(panels.GetComponentInChildren<UiMainMenu>(true).gameObject, "AchievementsButton");
		button.AddComponent<BoxCollider>();
		button.AddComponent<UIButtonActivate>().target = achievements;
	}
}
