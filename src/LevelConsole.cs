/*
 * Handles the "level" debug console commands. These unlock or lock all matches, print the current
 * scenario name, and build career progress with full results for the first N matches. They can
 * also force the current quest round to complete or fail and then end the match. Start registers
 * the component with UiConsole under "level", and UiConsole then passes the remaining words to
 * OnExecute with the subcommand in args[0].
 */
using SelneRa;
using UnityEngine;

public class LevelConsole : BaseBehaviour, SelneRa.IConsole
{
	/// <summary>
	/// Set to true by the "complete" branch; nothing in this class ever sets it back to false.
	/// </summary>
	public static bool _UsedLevelCompleteCheat = false;
	
	void Start ()
	{
		UiConsole.Register("level",this);
	}

	public void OnHelp ()
	{
		UiConsole.WriteLine("Help from LevelConsole");
	}

	/// <summary>
	/// Expects args to hold at least one element, since args[0] is read without a length check.
	/// Unrecognised subcommands do nothing, and the method returns true in every case.
	/// </summary>
	public bool OnExecute(string[] args, string baseCommand)
	{
		if (args[0] == "unlock")
		{
			if (args.Length == 2)
			{
				// With exactly two args only "all" is acted on; any other second word, such as a
				// level number, is accepted without effect.
				if (args[1] == "all")
				{
					StageManager.Instance.UnlockAllMatches = true;
					UiConsole.WriteLine("Unlocked all levels.");
				}
			}
			else
			{
				UiConsole.WriteLine("Invalid number of args. Usage level unlock all/levelNum");
			}
		}
		else if (args[0] == "lock")
		{
			if (args.Length == 2)
			{
				if (args[1] == "all")
				{
					StageManager.Instance.UnlockAllMatches = false;
					UiConsole.WriteLine("Locked all levels.");
				}
			}
			else
			{
				UiConsole.WriteLine("Invalid number of args. Usage level lock all/levelNum");
			}
		}
		else if (args[0] == "name")
		{
			ScenarioData scenarioData = StageManager.Instance.GetScenarioData ();
			if (scenarioData != null)
			{
				UiConsole.WriteLine (scenarioData.name);
			}
		}
		else if (args[0] == "max")
		{
			if (args.Length == 2)
			{
				// Example: "level max 3" builds three entries with index 1, 2 and 3, all three
				// balls earned, high score 1, and stage and match IDs looked up from CareerMap by
				// positions 0 to 2. A non-numeric count makes int.Parse throw.
				int lMatches = int.Parse (args[1]);
			
				MatchInfo[] matches = new MatchInfo[lMatches];
				for (int i=0; i<matches.Length; i++)
				{
					MatchInfo match = new MatchInfo ();
					if (match.matchBalls == null)
					{
						match.matchBalls = new bool[]{true, true, true};
					}
					match.highScore = 1;
					match.stageID = (int)CareerMap.GetStageByIndex (i);
					match.matchID = CareerMap.GetMatchIDByIndex (i);
					match.index = i+1;
					
					matches[i] = match;
				}
			
				// Replaces the whole career list, copies it into StageManager's current match
				// array, then saves, so the built progress persists.
				UserData.pInstance.CareerProgress = new System.Collections.Generic.List<MatchInfo> (matches);
				StageManager.CurrentStageMatchInfo = UserData.pInstance.pCareerProgress.ToArray ();
				UserData.Save ();
			}
		}
		else if (args[0] == "complete")
		{
			if (QuestManager.Instance != null && QuestManager.Instance.pCurrentQuest != null)
			{
				RoundData lRoundData = QuestManager.Instance.GetRoundData ();
				// The "complete" branch reports the round's own goal, score and star targets as
				// already reached.
				QuestManager.Instance.QuestEventTotalGoals (lRoundData._Goals);
				QuestManager.Instance.QuestEventTotalScore (lRoundData._Score);
				QuestManager.Instance.pCurrentQuest.OnStarsCollect (lRoundData._CollectStarsCount);
				QuestManager.Instance.pCurrentQuest.OnUpdateStatus (new object[3] {lRoundData._Goals, lRoundData._Score, lRoundData._CollectStarsCount});
				if (lRoundData != null)
				{
					for (int i = 0; i < lRoundData._NumberOfShots; i++)
					{
						// Shot must be valid so max contribution and high multiplier
						// so that ScenarioScoreRecord._RetaintionShotThreshold*RoundData._NumberOfShots shots should be taken into account.
						StageManager.matchStateData.GoalKickResult (5, new Vector2 (0, 0), null, 3);
					}
				
					// Each collect objective is credited with its full _CollectCount.
					if (lRoundData._CollectData != null && lRoundData._CollectData.Count > 0)
					{
						foreach (QuestCollectData lData in lRoundData._CollectData)
						{
							lData.OnCollect (lData._CollectCount);
						}
					}
				}
			
				_UsedLevelCompleteCheat = true;
			
				MatchLogic logic = FindObjectOfType<MatchLogic>();
				if (logic != null)
				{
					// SendMessage calls EndMatchWithDelay by name with a zero delay; the "fail"
					// branch calls EndMatch instead.
					logic.SendMessage ("EndMatchWithDelay", 0f);
				}
				else
				{
					UiConsole.WriteLine ("Error!! Could not find component of type SinglePlayerLogic");
				}
			}
			else
			{
				UiConsole.WriteLine ("Error!! Either QuestManager.Instance or QuestManager.Instance.pCurrentQuest is null.");
			}
		}
		else if (args[0] == "fail")
		{
			if (QuestManager.Instance != null && QuestManager.Instance.pCurrentQuest != null)
			{
				RoundData lRoundData = QuestManager.Instance.GetRoundData ();
				// The "fail" branch mirrors "complete" but reports zero goals, zero score and zero
				// stars.
				QuestManager.Instance.QuestEventTotalGoals (0);
				QuestManager.Instance.QuestEventTotalScore (0);
				QuestManager.Instance.pCurrentQuest.OnStarsCollect (0);
				QuestManager.Instance.pCurrentQuest.OnUpdateStatus (new object[3] {0, 0, 0});
				if (lRoundData != null)
				{
					for (int i = 0; i < lRoundData._NumberOfShots; i++)
					{
						// Shot must be invalid so least contribution
						// so that ScenarioScoreRecord._RetaintionShotThreshold*RoundData._NumberOfShots shots should be taken into account.
						StageManager.matchStateData.GoalKickResult (0, new Vector2 (0, 0), null, 3);
					}
				
					if (lRoundData._CollectData != null && lRoundData._CollectData.Count > 0)
					{
						foreach (QuestCollectData lData in lRoundData._CollectData)
						{
							lData.OnCollect (0);
						}
					}
				}
			
				MatchLogic logic = FindObjectOfType<MatchLogic>();
				if (logic != null)
				{
					logic.SendMessage ("EndMatch");
				}
				else
				{
					UiConsole.WriteLine ("Error!! Could not find component of type SinglePlayerLogic");
				}
			}
			else
			{
				UiConsole.WriteLine ("Error!! Either QuestManager.Instance or QuestManager.Instance.pCurrentQuest is null.");
			}
		}
		//no need to traverse any further
		return true;
	}
}
