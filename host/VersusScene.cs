// The start: the part of "mainscene" that the versus modes use: the "Multiplayer" state, the opponent's model aligner, and the
// challenger mannequin with the male and female models it clones for each opponent (the prefabs the
// scene refers to, src/Resources/Prefabs).
using System.Collections.Generic;
using UnityEngine;

public static partial class GameHost
{
	// The aligner of the opponent's model on the menus: its body and face animations.
	static void BuildChallengerModelAligner(GameObject managers)
	{
		GameObject go = Child(managers, "ChallengerModelAligner");
		ChallengerModelAligner aligner = go.AddComponent<ChallengerModelAligner>();
		aligner._Animation = go.AddComponent<Animation>();
		GameObject face = Child(go, "Player_Geo");
		face.AddComponent<SkinnedMeshRenderer>();
		aligner.playerGeoAnimation = face.AddComponent<Animation>();
		aligner.faceAnimations = new ChallengerModelAligner.PositionModeFaceLink[0];
		Wire(aligner, 2);
	}

	// The state the career HUD's multiplayer button goes to: the mode tiles.
	static void BuildVersusStates(GameObject fsm, List<DalvarenFiniteState> states, List<string> keys)
	{
		states.Add(new DalvarenFiniteState("Multiplayer"));
		keys.Add("Multiplayer");
		State(fsm, "Multiplayer", typeof(MultiplayerLogic));
	}

	// The match's pause button group, shown with the versus HUD.
	static void BuildVersusPanels(GameObject panels)
	{
		Add<PauseGroup>(Child(panels, "PauseGroup"));
	}

	static void BuildChallengerMannequin(GameObject managers)
	{
		ChallengerMannequin mannequin = Child(managers, "ChallengerMannequin").AddComponent<ChallengerMannequin>();
		mannequin._MaleChallengerTemplate = Resources.Load<GameObject>("Prefabs/ChallengerMale");
		mannequin._FemaleChallengerTemplate = Resources.Load<GameObject>("Prefabs/ChallengerFemale");
	}
}
