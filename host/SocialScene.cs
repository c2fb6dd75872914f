// The start: the social part of "mainscene" as the scene holds it (the career HUD's gift button), and another
// player's device against the same game server, so that friends and gifts have a second player.
using SelneRa;
using UnityEngine;

public static partial class GameHost
{
	// The gift button on the career map's HUD, which its view wires to UICareerHud.OnClickGift.
	static void BuildSocial(GameObject panels)
	{
		UICareerHud careerHud = panels.GetComponentInChildren<UICareerHud>(true);
		Button(careerHud, "GiftButton", "OnClickGift");
	}

	// Another player's device: the game starts over as Start does, in that player's data folder, while the
	// server keeps running with what the players before it posted. The frames run with Step/RunUntil.
	public static void StartAnotherPlayer(string dataPath)
	{
		ResetGameStatics();
		EngineLoop.Reset(dataPath);
		ResetProcessStatics(typeof(EnergyManager), typeof(CGAdManager));
		EngineLoop.RegisterScene("mainscene", BuildMainScene);
		BuildStartScene();
	}
}
