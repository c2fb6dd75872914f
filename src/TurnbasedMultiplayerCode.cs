/*
 * Builds match data for turn-based multiplayer and drives the network steps that reach a room.
 * MultiplayerMatch either generates a stage and scenario list or takes one through SetMatchData,
 * then turns it into a MatchData asset registered with StageManager. TurnbasedMultiplayerLogic
 * starts the multiplayer manager with its event callback, creates a turn manager and loads the
 * turn-based UI from a bundle. On connection it joins the lobby and then joins or creates a room.
 * When the scenario countdown ends, only the master client begins the turn.
 */
using UnityEngine;
using SelneRa;
using SelneRa.Networking;
using System.Collections.Generic;
using System;

[Serializable]
public class MatchScenarioData
{
    public int MatchID;
    public int ScenarioID;

    public MatchScenarioData()
    {
        MatchID = 0;
        ScenarioID = 0;
    }
}

[Serializable]
public class MultiplayerMatchData
{
	public int _Stage;
	/// <summary>
	/// Defaults to an empty array, so the scenario loop in GetMatchDataToSetup runs zero times when
	/// nothing was generated.
	/// </summary>
	public MatchScenarioData[] _Scenarios = new MatchScenarioData[0];
}

public class MultiplayerMatch
{
	private MatchData.Type mMatchType;
	/// <summary>
	/// Starts as an empty match and is replaced as a whole by SetMatchData or
	/// GenerateRandomMatchData.
	/// </summary>
	MultiplayerMatchData mMatchGenerated = new MultiplayerMatchData();

	public void Init (MatchData.Type type)
	{
		mMatchType = type;
	}

	public void SetMatchData (MultiplayerMatchData matchData)
	{
		mMatchGenerated = matchData;
	}

	 public MultiplayerMatchData GenerateRandomMatchData(int stageId, int scenariosCount)
    {        
        mMatchGenerated = new MultiplayerMatchData();
        mMatchGenerated._Stage = stageId;
        // Random scenarios for the stage are used only once the "TutorialvsBot" tutorial is
        // complete and the bot matches are finished; until then, the fixed first-time bot scenario
        // list is used.
        mMatchGenerated._Scenarios  = (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot") && SHBasicsTutorialFlowManager.FinishedBotMatches()) ? ScenarioManager.pInstance.GetRandomScenarios ((Stage) stageId).ToArray() : SHBasicsTutorialFlowManager.GetFTUEBotScenarios().ToArray();
        return mMatchGenerated;
    }

    public MatchData GetMatchDataToSetup()
    {
        MatchData matchData       =  ScriptableObject.CreateInstance<MatchData>();
        matchData.stage           =  (Stage) mMatchGenerated._Stage;
        // Bundle path of the form "<stage>.unity3d/<stage>"; for example, a stage named X gives
        // "X.unity3d/X".
        matchData.stageModel      =  matchData.stage.ToString() + ".unity3d/" + matchData.stage.ToString();
        matchData.scenarios       =  new List<ScenarioData>();
        // Sets the global current stage as a side effect, before the scenarios are resolved.
        StageManager.currentStage =  matchData.stage;

        if (mMatchGenerated != null)
        {
            for (int sIndex = 0;  sIndex < mMatchGenerated._Scenarios.Length;  sIndex++)
            {
                MatchScenarioData scenarioData = mMatchGenerated._Scenarios[sIndex];
                ScenarioData      scenario     = null;

                // A scenario lookup that throws is logged with its IDs and skipped, and one that
                // returns null is dropped silently, so the result can hold fewer scenarios than
                // the generated list.
                try
                {
                    scenario     =   ScenarioManager.pInstance.GetScenarioData (scenarioData);
                    if (scenario != null)
                    {
                        matchData.scenarios.Add(scenario);
                    }
                }

                catch (Exception ex)
                {
                    Debug.LogError(ex.Message + ": MatchID :" + scenarioData.MatchID + ": ScenarioID :" + scenarioData.ScenarioID);
                }
            }
        }

        matchData.scoreBonus    =  0;
        matchData.id            =  -1;
        matchData.type          =  mMatchType;

        // Registers the finished match with StageManager before returning it to the caller.
        StageManager.SetCustomMatchData(matchData);
        AudioController.PlayVO(new string[2] {"VO_Lets_Do_This_3", "VO_May_The_Games_Begin_4"}, VOType.UI, "VO");	

        return matchData;
    }

    public MultiplayerMatchData GetGeneratedMatchData()
    {
    	return mMatchGenerated;
    }
}

/// <summary>
/// Logic for the multiplayer turnbased mode.
/// </summary>
public class TurnbasedMultiplayerLogic : StateBase , INetworkManagerCallbacks {

    public const string  TurnbasedUIPath  =  "turnbased.unity3d/UITurnbased";

    public MatchLogic    _MatchLogic;

    UITurnbased          mUITurnbased;
    SoccerTurnManager    mTurnManager;

    #region methods
    protected override void Init()
    {
        base.Init();
        // OnNetworkEventCallback is registered here, and DeInit passes the same callback to
        // unregister it.
        CGMultiplayerManager.Init(true,OnNetworkEventCallback);
        // The turn manager lives on a new GameObject created here and is given the match logic.
        mTurnManager    =  new GameObject("TurnManager").AddComponent<SoccerTurnManager>();
        mTurnManager.Init(_MatchLogic);
        // Subscribed here and removed in DeInit; the two must stay paired, or a stale handler
        // survives a reinit.
        _MatchLogic.scenarioLogic._Countdown.OnCountDownDone    +=  OnCountDownDone;

        // The UI arrives asynchronously, and mUITurnbased stays null until OnLoadingFromBundle
        // completes.
        ResourceManager.Load(TurnbasedUIPath,OnLoadingFromBundle,ResourceManager.ResourceType.Object);
    }

    protected override void DeInit()
    {
        base.DeInit();
        mTurnManager.DeInit();
        _MatchLogic.scenarioLogic._Countdown.OnCountDownDone    -=  OnCountDownDone;
        CGMultiplayerManager.DeInit(OnNetworkEventCallback);
        // DeInit can run before the UI load has finished, so the UI may not exist yet.
        if (mUITurnbased != null)
        {
            Destroy(mUITurnbased.gameObject);
            mUITurnbased    =  null;
        }
    }

    void Update () {
        
    }

    void OnLoadingFromBundle(ResourceEvent inEvent , string inPath , object inObject , object inUserData)
    {
        // Callbacks for other paths are ignored.
        if (inPath  ==  TurnbasedUIPath)
        {
            if (inEvent  ==  ResourceEvent.COMPLETE)
            {
                GameObject newObject    =  Instantiate((GameObject) inObject);
                mUITurnbased            =  newObject.GetComponent<UITurnbased>();
            }

            else if (inEvent == ResourceEvent.ERROR)
            {
                Debug.Log("Failed to load bundle" + inPath);
            }
        }
    }
    #endregion

    #region Event Handlers
    void OnCountDownDone()
    {
        // Only the master client starts the turn, so it begins once per room rather than on every
        // client.
        if (CGMultiplayerManager.pIsMaster)
        {
            mTurnManager.BeginTurn();
        }
    }
    #endregion

    #region Network Callbacks
    public void OnNetworkEventCallback(CGNetworkEventCode inEvent, params object[] eventData)
    {
        // Each raw event code name is shown as the connection-state text.
        if(mUITurnbased != null)
        {
            mUITurnbased.SetConnectionState(inEvent.ToString());
        }

        // Event codes without a case here produce no action beyond the UI text update.
        switch(inEvent)
        {
            case CGNetworkEventCode.ConnectedToServer:
            {
                OnConnectedToServer();
                break;
            }

            case CGNetworkEventCode.ConnectionLost:
            {
                OnConnectionLost(eventData);
                break;
            }

            case CGNetworkEventCode.JoinedLobby:
            {
                OnJoiningLobby();
                break;
            }

            case CGNetworkEventCode.LeftLobby:
            {
                OnLeavingLobby();
                break;
            }

            case CGNetworkEventCode.CreatedRoom:
            {
                OnCreatingRoom();
                break;
            }

            case CGNetworkEventCode.JoinedRoom:
            {
                OnJoiningRoom();
                break;
            }

            case CGNetworkEventCode.LeftRoom:
            {
                OnLeavingRoom();
                break;
            }
        }
    }

    public void OnInitComplete()
    {}

    public void OnInitFailed()
    {}

    public void OnConnectedToServer()
    {
        CGMultiplayerManager.JoinLobby();
    }

    public void OnConnectionLost(object[] causeData)
    {}

    public void OnJoiningLobby()
    {
        // A single room property filter, passed to JoinOrCreateRoom, so which rooms match depends
        // on this key and value.
        Dictionary<string,object> match_filter = new Dictionary<string, object>()
        {
            {"SL" , "Temp"}
        };
        CGMultiplayerManager.JoinOrCreateRoom(match_filter,2,true,true);
    }

    public void OnLeavingLobby()
    {}

    public void OnCreatingRoom()
    {}

    public void OnJoiningRoom()
    {
    }

    public void OnJoinRoomfailed()
    {}

    public void OnLeavingRoom()
    {}

    public void OnOtherPlayerConnected(object newPlayer)
    {
        // Hides the turn-based UI once another player joins.
        mUITurnbased.SetVisibility(false);
    }

    public void OnOtherPlayerDisconnected(object playerDisconnected)
    {}
    #endregion
}
