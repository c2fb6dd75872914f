/*
 * Drives first-time tutorials by match index. When the HUD shows, it picks a tutorial for
 * StageManager.currentMatch and starts it through a coroutine, first granting free powerups for
 * powerup tutorials that are not yet complete. Finished tutorials become analytics funnel events,
 * and a goal in the first match schedules a follow-up tutorial. Restarting or giving up marks the
 * current match's tutorials complete, cancels pending starts and saves.
 */
using UnityEngine;
using System.Collections;
using SelneRa;

public class FTUEManager : Singleton<FTUEManager>
{
	public bool isActive = false;
	public Mannequin mannequin = null;
		
	public const string FTUE_KEY = "FTUE_COMPLETE";

	private void Awake()
	{
		RegisterSingleton(this);
		ScenarioLogic.OnScenarioStart += HandleOnScenarioStart;
		ScenarioLogic.OnGoal += HandleOnGoalScored;

		Debug.LogError("FtUE");
		// The handler is an anonymous lambda with no stored reference, so this class never removes
		// it. It passes null because HandleOnObjectiveUIClosed ignores its player argument.
		Singleton<SHBasicsTutorialFlowManager>.Instance._MatchLogic.hud.OnShow += () => HandleOnObjectiveUIClosed(null);

		PauseMenu.OnRestarting += HandleOnRestarting;
		PauseMenu.OnGivingUp += HandleOnRestarting;
	}
	private void HandleOnRestarting()
	{
		// Only match indices 0, 3, 5, 6 and 7 have tutorials to mark; any other index marks
		// nothing but still unsubscribes, stops coroutines and saves.
		if (StageManager.currentMatch == 0)
		{
			Data.Persistent.MarkTutorialComplete("TutorialSwipe_Saga");
			Data.Persistent.MarkTutorialComplete("TutorialBend");
			Data.Persistent.MarkTutorialComplete("TutorialKeepGoing");
			Data.Persistent.MarkTutorialComplete("TutorialKick");
			Data.Persistent.MarkTutorialComplete("TutorialEncourage");
		}
		else if (StageManager.currentMatch == 3)
		{
			Data.Persistent.MarkTutorialComplete("TutorialCollect");
		}
		else if (StageManager.currentMatch == 5)
		{
			Data.Persistent.MarkTutorialComplete("TutorialMultiBall");
		}
		else if (StageManager.currentMatch == 7)
		{
			Data.Persistent.MarkTutorialComplete("TutorialTimer");
		}
		else if (StageManager.currentMatch == 6)
		{
			Data.Persistent.MarkTutorialComplete("TutorialFreezeBall");
		}

		// The handler removes itself, so it runs at most once per instance; StopAllCoroutines then
		// cancels any delayed tutorial start that is still waiting.
		PauseMenu.OnRestarting -= HandleOnRestarting;
		PauseMenu.OnGivingUp -= HandleOnRestarting;

		StopAllCoroutines();

		Singleton<Data>.Instance.Save();
	}

	/// <summary>
	/// Free powerup lists passed to PowerupManager.FreePowerUps before the matching powerup
	/// tutorial is queued.
	/// </summary>
	public MatchData.FreePowerup[] _FireBallPowerUp;
	public MatchData.FreePowerup[] _MagnetBallPowerUp;
	public MatchData.FreePowerup[] _MultiBallPowerUp;
	public MatchData.FreePowerup[] _FreezeBallPowerUp;
	private void HandleOnTutorialFinsihed(Tutorial obj)
	{
		// Tutorial names not listed below leave this empty, and no funnel event is sent.
		string subMatchNumber = string.Empty;
		// Level tutorial
		if (obj.name == "TutorialKick")
		{
			subMatchNumber = "3A";
		}
		else if (obj.name == "TutorialObjective1")
		{
			subMatchNumber = "3B";
		}
		else if (obj.name == "TutorialTargetOkay" || obj.name == "TutorialObjective2" || obj.name == "TutorialScoreOkay")
		{
			subMatchNumber = "1B";
		}
		else if (obj.name == "TutorialTargetGood" || obj.name == "TutorialScoreGood") 
		{
			subMatchNumber = "1C";
		}
		else if (obj.name == "TutorialFireBall" || obj.name == "TutorialMultiBall" || obj.name == "TutorialMagnetBall" || obj.name == "TutorialFreezeBall" || obj.name == "TutorialTimer")
		{
			subMatchNumber = "1";
		}
		else if (obj.name == "TutorialEquipItem")
		{
			subMatchNumber = "3";
		}
		else if (obj.name == "TutorialEquipShirt")
		{
			subMatchNumber = "4";
		}
		else if (obj.name == "TutorialLeaveLocker")
		{
			subMatchNumber = "5";
		}

		// GA Funnel
		if (!string.IsNullOrEmpty(subMatchNumber))
		{
			// The format gets the one-based match number and the sub-match code; for example,
			// TutorialKick finishing in match index 0 gives the arguments 1 and "3A".
			string progressionEvent = string.Format(CGAnalyticEventsData.pInstance._LevelTutorial, StageManager.currentMatch + 1, subMatchNumber);
			CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, progressionEvent);
		}
		// Ui Swipe ParticleSystem Tutorial
		if (obj.name == "TutorialSwipe_Saga" || obj.name == "TutorialBend")
		{
			Singleton<SHBasicsTutorialFlowManager>.Instance.SetActiveSwipeParticles(false);
			Singleton<SHBasicsTutorialFlowManager>.Instance.SetActiveFingerGesture(false);
		}
	}

	public void Start()
	{
		if (Singleton<TutorialManager>.Instance != null)
		{
			// Subscribed in Start and only when the TutorialManager instance exists; without it,
			// started and finished tutorials are not handled here.
			Singleton<TutorialManager>.Instance.OnTutorialStarted += HandleOnTutorialStarted;
			Singleton<TutorialManager>.Instance.OnTutorialFinsihed += HandleOnTutorialFinsihed;
		}
	}

	private void HandleOnTutorialStarted(Tutorial inTutorial)
	{
		if (inTutorial.name == "TutorialSwipe_Saga")
		{
			Singleton<SHBasicsTutorialFlowManager>.Instance.ShowSwipeParticles(true);
            Singleton<SHBasicsTutorialFlowManager>.Instance.ShowFingerGestures(true);
        }
		else if (inTutorial.name == "TutorialBend")
		{
			Singleton<SHBasicsTutorialFlowManager>.Instance.ShowSwipeParticles(false);
            Singleton<SHBasicsTutorialFlowManager>.Instance.ShowFingerGestures(false);
        }
	}

	private void HandleOnObjectiveUIClosed(PrototypePlayer inPlayer)
	{
		if (StageManager.CurrentMatchType != CommonTypes.MatchType.PLAYER)
			return;

		// Match 0 starts TutorialShowTime only while it is incomplete and the stage has no match
		// info; otherwise match 0 starts nothing, since no later branch tests index 0.
		if (!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialShowTime")
			&& StageManager.currentMatch == 0
			&& StageManager.CurrentStageMatchInfo.Length == 0)
		{
			StartCoroutine(DelayedStartFirstTutorial("TutorialShowTime"));
		}
		else if (StageManager.currentMatch == 2)
		{
			StartCoroutine(DelayedStartFirstTutorial("TutorialScore"));
		}
		else if (StageManager.currentMatch == 3)
		{
			// Match 3 waits 1.85 seconds; every other start here uses the zero default delay.
			StartCoroutine(DelayedStartFirstTutorial("TutorialCollect", 1.85f));
		}
		else if (StageManager.currentMatch == 4)
		{
			// For indices 4, 5 and 6 the free powerup is granted before the tutorial is queued,
			// and neither happens once that tutorial is complete.
			if (!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialFireBall"))
			{
				PowerupManager.FreePowerUps(_FireBallPowerUp, false);
				StartCoroutine(DelayedStartFirstTutorial("TutorialFireBall"));
			}
		}
		else if (StageManager.currentMatch == 5)
		{
			if (!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialMultiBall"))
			{
				PowerupManager.FreePowerUps(_MultiBallPowerUp, false);
				StartCoroutine(DelayedStartFirstTutorial("TutorialMultiBall"));
			}
		}
		else if (StageManager.currentMatch == 7)
		{
			StartCoroutine(DelayedStartFirstTutorial("TutorialTimer"));
		}
		else if (StageManager.currentMatch == 6) 
		{
			if (!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialFreezeBall"))
			{
				PowerupManager.FreePowerUps(_FreezeBallPowerUp, false);
				StartCoroutine(DelayedStartFirstTutorial("TutorialFreezeBall"));
			}
		}
	}

	IEnumerator DelayedStartFirstTutorial(string inName, float inDelay = 0f)
	{
		yield return new WaitForSeconds(inDelay);

		Singleton<TutorialManager>.Instance.StartTutorial(inName);
	}

	public void FinishFTUE()
	{
		ScenarioLogic.OnScenarioStart -= HandleOnScenarioStart;
		ScenarioLogic.OnGoal -= HandleOnGoalScored;

		// Only the scenario events are removed here; the PauseMenu, HUD and TutorialManager
		// subscriptions stay in place.
		PlayerPrefs.SetString(FTUE_KEY, string.Empty);
	}

	private void HandleOnGoalScored(ScenarioLogic sl, float multiplier, Vector2 pos, int inScoreRangeIdx)
	{
		string progressionEvent = string.Empty;

		// Each goal in match index 0 after TutorialShowTime is complete schedules
		// TutorialKeepGoing one second later and sends the funnel event for level 1, step 1.
		if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialShowTime") && StageManager.currentMatch == 0)
		{
			StartCoroutine(StartTutorial("TutorialKeepGoing", 1f));

			progressionEvent = string.Format(CGAnalyticEventsData.pInstance._LevelTutorial, 1, 1);
			CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, progressionEvent);
		}
	}

	private void HandleOnScenarioStart(string scenarioId, bool inClimaxShot)
	{
	}

	IEnumerator StartTutorial(string inTutorialName, float inDelay)
	{
		yield return new WaitForSeconds(inDelay);

		Singleton<TutorialManager>.Instance.StartTutorial(inTutorialName);
	}

	public void ObjectiveCompletedTutorial()
	{
		// Unlike the HUD-driven starts, this one starts immediately, without a coroutine, and only
		// in PLAYER matches.
		if (StageManager.CurrentMatchType == CommonTypes.MatchType.PLAYER)
			Singleton<TutorialManager>.Instance.StartTutorial("TutorialObjectiveCompleted");
	}

	public void HandleOnKick()
	{
		Singleton<TutorialManager>.Instance.DelayedFinishActiveTutorial();
	}

	private void LoadFTUEOutfit()
	{
			
		//Hardcode style
		string name = "PELÉ";
		string number = "10";
		CustomJerseyColor color = CustomJerseyColor.BLACK;
		string charName = "Brazil";

		OutfitData data = null;
		OutfitData temp = null;

		// The outfit is looked up by ID in the catalogue; if none matches, an error is logged and
		// the mannequin is left unchanged.
		foreach(OutfitData outfit in LockerRoomLogic.outfitCat.outfits)
		{
			if (outfit.ID == charName)
			{
				data = outfit;
				break;
			}
		}

		if(data == null)
		{
			CGDebug.LogError("Couldn't find the FTUE outfit in the database");
			return;
		}

		// The chosen outfit's pieces are copied into a new OutfitData, so skin and hair are set on
		// the copy and not on the catalogue entry.
		temp = new OutfitData();

		temp.shirt = data.shirt;
		temp.shoes = data.shoes;
		temp.shorts = data.shorts;
		temp.socks = data.socks;
		temp.Ball = data.Ball;

		//Update the skin
		foreach(Skin skin in LockerRoomLogic.articleCat.skins)
		{
			if(skin.ID == "skinDark_02")
			{
				temp.skin = skin;
			}
		}

		foreach(Hair hair in LockerRoomLogic.articleCat.hair)
		{
			if(hair.ID == "hairDapper")
			{
				temp.hair = hair;
			}
		}

		temp.WearOutfit(mannequin, name, number, color);
	}
}
