/*
 * Debug shortcut: pressing P, once the quest and stage managers report ready, puts the inspector's
 * MatchData first among the Street matches, fills its first round from XML quest 1 and starts
 * single-player play.
 */
using UnityEngine;

public class QuickPlay : MonoBehaviour {
	public static QuickPlay pInstance = null;
	//Demo member variables
	public SinglePlayerLogic _SinglePlyerLogic;
	public MatchData _MatchData;

	void Awake()
	{
		// Assigned in Awake, so the last instance to wake is the one referenced.
		pInstance = this;
	}
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown(KeyCode.P))
		{
			//Quick hack to bypass xml based loading:
			if(QuestManager.Instance != null 
			   && QuestManager.Instance.IsReady()
			   && StageManager.Instance != null
			   && StageManager.Instance.IsReady())
			{
				StageManager.currentMatch = 0;

				CGQuestData questData = _MatchData._QuestData;
				StageManager.CurrentStageMatchInfo = PlayerIOManager.Database.GetStageData();
				MatchData[] matches = StageManager.GetMatches(Stage.Street);
				if(matches != null)
				{
					// Replaces the first Street match with the inspector's match; a null array
					// skips this.
					matches[0] = _MatchData;
				}


				if(questData != null && questData._RoundData != null && questData._RoundData.Count > 0)
				{
					CGQuest quest = QuestManager.Instance.GetXMLQuestData(1);
					if(quest != null && quest._QuestRoundData != null)
					{
						// Only the first round is copied, and only when quest 1 exists with round
						// data.
						questData._RoundData[0].SetRoudData(quest._QuestRoundData[0]);
					}
					questData.SetXMLQuestData(quest);
					System.Collections.Generic.List<MatchData> theList = new System.Collections.Generic.List<MatchData>(matches);
					// Entry 0 is removed and added back with a list built from the edited matches
					// array.
					StageManager.Instance.mMatches.Remove(0);
					StageManager.Instance.mMatches.Add(0, theList);
				}
				QuestManager.Instance.ResetRoundScenarios();
				_SinglePlyerLogic.Initialize();
			}



		}
	}
}
