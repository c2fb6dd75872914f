/*
 * ScriptableObject asset describing one match: its type, stage, scenario list, optional quest
 * data, goalie difficulty, free power-ups and reward packages.
 */
using UnityEngine;
using System.Collections.Generic;
using SelneRa;

/// <summary>
/// Class storing match data information
/// </summary>
public class MatchData : ScriptableObject {
    public string _StageName = "";
	
	/// <summary>
	/// The type.
	/// </summary>
	public Type type;
	
	/// <summary>
	/// The id. 
	/// </summary>
	public int id;
	
	public int stageId;
	public List<ScenarioData> scenarios;
    public CGQuestData _QuestData;
    public enum Type {
        Career,
        Blitz,
        Challenge,
        RealTimeMultiplayer,
        TurnBasedMultiplayer,
        FREEKICK,
        FTUE,
        Exhibition,
        BallCompletion,
        /// <summary>
        /// Quest, Arcade, SinglePlayer and Regular share Career's value, so they compare equal to
        /// Career and cannot be told apart at run time.
        /// </summary>
        Quest = Career,
        Arcade = Career,
        SinglePlayer = Career,
        Regular = Career
    }

    public enum RewardType {
        Ticket,
        VaultUnlock,
        Customization,
        PowerUp
    }
	
	// Opponent uniform info
	public string defenderUniformBundleName;
	
	
	// Stage assets
	public string stageModel;

	[Range(0,10)]
	public int goalieDifficulty = 1;
	public int maxScore;
	public Stage stage = Stage.Indoor;
	public int scoreBonus = 10;
	/// <summary>
	/// Ignores all its arguments and returns the quest manager's high score.
	/// </summary>
	public int GetMaxScore(Stage stage, int matchID, bool createEvent = true) {
        return QuestManager.Instance.GetHighScore();
    }

    [System.Serializable]
	public struct FreePowerup {
		public PowerupType powerupType;
		public int count;
	}
	public FreePowerup[] powerupList;
	
	[HideInInspector]
	public string[] rewardPackageNames = new string[3];
}
