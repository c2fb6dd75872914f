// The start: the parts of "mainscene" that play with friends, Blitz and turn-based play use: the Blitz
// states' references to the match, the turn-based state (no code changes to it; it runs when entered) and
// the play-with-friends panels the scene holds.
using System.Collections.Generic;
using UnityEngine;

public static partial class GameHost
{
	// Another player's device on the same game server: the engine starts over with that player's data
	// folder while the server keeps what it stores.
	public static void StartOtherPlayer(string dataPath)
	{
		EngineLoop.Reset(dataPath);
		ResetGameStatics();
		if (pOnDataFolderOpened != null)
			pOnDataFolderOpened(dataPath);
		EngineLoop.RegisterScene("mainscene", BuildMainScene);
		BuildStartScene();
	}

	static void BuildFriendPlay(GameObject fsm, GameObject panels, GameObject managers, GameObject match)
	{
		MatchLogic matchLogic = match.GetComponent<MatchLogic>();
		// A launch starts out of Photon's rooms (the stand-in keeps them in this process).
		PhotonNetwork.Disconnect();

		// The Blitz states play on the scene's match.
		BlitzLogic blitz = fsm.GetComponentInChildren<BlitzLogic>(true);
		BlitzPreMatchLogic blitzPreMatch = fsm.GetComponentInChildren<BlitzPreMatchLogic>(true);
		blitz.match = matchLogic;
		blitz._BlitzPreMatchLogic = blitzPreMatch;
		blitz._CareerMapLogic = fsm.GetComponentInChildren<CareerMapLogic>(true);
		blitz._PauseMenu = matchLogic.hud._PauseMenu;
		blitzPreMatch.pmPanel = Add<BlitzPreMatchPanel>(Child(panels, "BlitzPreMatchPanel"));
		blitzPreMatch._HomeLogic = fsm.GetComponentInChildren<HomeLogic>(true);

		// The turn-based state, registered with the others.
		var states = (List<DalvarenFiniteState>)typeof(DalvarenFSM).GetField("_states", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(fsm.GetComponent<DalvarenFSM>());
		var keys = (List<string>)typeof(DalvarenFSM).GetField("_stateKeys", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(fsm.GetComponent<DalvarenFSM>());
		states.Add(new DalvarenFiniteState("TurnbasedMultiplayer"));
		keys.Add("TurnbasedMultiplayer");
		State(fsm, "TurnbasedMultiplayer", typeof(TurnbasedMultiplayerLogic)).GetComponent<TurnbasedMultiplayerLogic>()._MatchLogic = matchLogic;
	}
}
