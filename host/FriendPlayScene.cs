// The start: the parts of "mainscene" that play with friends, Blitz and turn-based play use: the Blitz
// states' references to the match, the turn-based state (no code changes to it; it runs when entered) and
// the play-with-friends panels the scene holds.
using System.Collections.Generic;
using UnityEngine;

public static partial class GameHost
{
	static void BuildFriendPlay(GameObject fsm, GameObject panels, GameObject managers, GameObject match)
	{
		MatchLogic matchLogic = match.GetComponent<MatchLogic>();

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
