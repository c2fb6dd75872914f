/*
 * Builds and runs one Blitz round as a state. Init reads the blitz data stored in StageManager and
 * turns its random scenarios into a fresh MatchData. It hands that data to the match and
 * subscribes to match, pause and countdown events. It also adds the HUD and the optional timer and
 * shot feedback panels. DeInit removes the same handlers and panels and clears the stored match
 * data. Giving up, the end of the match and Exit return to the "Blitz Pre Match" state, while
 * Restart enters "Blitz" again.
 */
using System.Collections.Generic;
using UnityEngine;
using SelneRa;

public class BlitzLogic : StateBase
{
    public MatchLogic match;

	public PauseMenu _PauseMenu;	
    [HideInInspector]
	public CareerMapLogic _CareerMapLogic;	
	
	/// <summary>
	/// Set in OnAwake, so it holds the most recently awakened instance and stays null before that.
	/// </summary>
	private static BlitzLogic mInstance = null;
	
    public BlitzPreMatchLogic _BlitzPreMatchLogic;

    public const string WorldTournamentID = "WorldTournament"; 

    public static BlitzLogic Instance
    {
        get { return mInstance; }
    }

    protected override void OnAwake()
    {
        base.OnAwake();
        mInstance = this;
    }

    public const string TournamentDataKey = "TournamentData";
    public const string GuestTournamentDataKey = "GuestTournamentData";

    protected override void Init()
    {

        // The blitz data is stored by the pre-match state when the server answers. If it is null,
        // the assert fires and the read of randomBlitz below fails.
        BlitzData blitzData = StageManager.Instance.blitzData;
        CGDebug.Assert(blitzData != null);
        base.Init();
        // These are static events, so each one is removed again in DeInit with the same handler.
        MatchLogic.StageLoaded += HandleStageLoaded;
        MatchLogic.OnMatchEnded += HandleOnMatchEnded;
        PauseMenu.OnGivingUp += HandleExitGame;
        PauseMenu.OnRestarting += HandleOnRestarting;
        // we need to create our own match data. we can't re-use the dailies match data
        // because blitz uses 15 scenarios.
        MatchData md = ScriptableObject.CreateInstance<MatchData>(); 
        md.stage = (Stage)blitzData.randomBlitz.stage;
        // Built from the stage's enum name. For a stage named Beach this gives
        // "beach.unity3d/Beach".
        md.stageModel = md.stage.ToString().ToLower() + ".unity3d/" +md.stage.ToString();
        md.scenarios = new List<ScenarioData>();
        md.type = MatchData.Type.Blitz;

        CGDebug.Log("rsc: " + blitzData.randomBlitz.randomScenarios.Count);

        // Adds one ScenarioData per random scenario, kept in the server's order.
        for (int i = 0; i < blitzData.randomBlitz.randomScenarios.Count; i++)
        {
            RandomScenarioData c = blitzData.randomBlitz.randomScenarios[i];
            
            ScenarioData sd = ScenarioData.GetScenarioData(c.match, c.scenario);  

            md.scenarios.Add(sd);
        }

        md.scoreBonus = 0; 
        md.id = -1; 

        // This overrides the type set above, so a round started from a Challenge keeps that type.
        if (StageManager.CurrentMatchType == MatchData.Type.Challenge)
        {
            md.type = MatchData.Type.Challenge;
        }
        else
        {
            md.type = MatchData.Type.Blitz;
        }
        // Registered before match.Initialize, and cleared again by
        // StageManager.ClearBlitzMatchData in DeInit.
        StageManager.SetBlitzMatchData(md);
        // The round's clock waits for its first kick, whatever an earlier match's kick left set.
        QuestTimer.pStartTimer = false;
        match.Initialize(md, string.Empty, true);
        // Each countdown handler removes itself on its first call. DeInit removes them again in
        // case the countdown never fired.
        match.scenarioLogic._Countdown.OnCountDownDone += OnCountDownDone;
        match.scenarioLogic._Countdown.OnCountDownStart += OnCountDownStart;
        Singleton<PlayerModelAligner>.Instance.SetPositionMode(PositionMode.SinglePlayer);
        _CareerMapLogic.HideUI();
        UiLoadingCursor.Show(false);
        AddPanel(match.hud, true);
        // The timer panel exists only after LoadBlitzTimerPanel has run, which happens when the
        // pre-match state receives blitz data.
        if (mBlitzTimerPanel != null)
        {
            AddPanel(mBlitzTimerPanel, true);
        }

        // Load shot feedback panel 
        Object prefab = ResourceManager.LoadFromResources(filename: "Panel - Goal Feedback");

        // If the prefab fails to load, the round runs without feedback. DeInit checks for null
        // before destroying it.
        if(prefab != null)
        {
            mShotFeedBackPanel = (Instantiate(prefab) as GameObject).GetComponent<ShotFeedbackPanel>();
            // The panel is parented to the GUI's state panels, and its local position and scale
            // are reset so it sits at that parent's origin at unit scale.
            mShotFeedBackPanel.transform.parent = Singleton<GuiManager>.Instance._StatePanels;
            mShotFeedBackPanel.transform.localPosition = Vector3.zero;
            mShotFeedBackPanel.transform.localScale = Vector3.one;
            mShotFeedBackPanel.gameObject.SetActive(true);
        }
    }

    void HandleStageLoaded()
    {
        GuiManager.HideTransitionPanel();
    }

    void OnCountDownStart()
    {
        match.scenarioLogic._Countdown.OnCountDownStart -= OnCountDownStart;
    }

    void OnCountDownDone()
    {
        match.scenarioLogic._Countdown.OnCountDownDone -= OnCountDownDone;
    }

    int mPlayerRankBeforeMatch;   

    /// <summary>
    /// The round's clock and score, loaded once; the round shows it while it plays.
    /// </summary>
    private BlitzTimerPanel mBlitzTimerPanel;

    public void LoadBlitzTimerPanel()
    {
        // Returns early once loaded, so repeated data refreshes still create only one timer panel.
        if (mBlitzTimerPanel != null)
        {
            return;
        }
        Object prefab = ResourceManager.LoadFromResources(filename: "Panel - BlitzTimer");
        if (prefab != null)
        {
            mBlitzTimerPanel = (Instantiate(prefab) as GameObject).GetComponent<BlitzTimerPanel>();
            mBlitzTimerPanel.transform.parent = Singleton<GuiManager>.Instance._StatePanels;
            mBlitzTimerPanel.transform.localPosition = Vector3.zero;
            mBlitzTimerPanel.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// NonSerialized, so it is not saved with the scene. The pre-match state resets it to false in
    /// its DeInit.
    /// </summary>
    [System.NonSerialized]
    public bool _NewRankAchieved;

    /// <summary>
    /// The shot feedback panel. It's instantiated on Init.
    /// </summary>
    private ShotFeedbackPanel mShotFeedBackPanel;

    protected override void DeInit()
    {
        base.DeInit();

        match.scenarioLogic._Countdown.OnCountDownDone -= OnCountDownDone;
        match.scenarioLogic._Countdown.OnCountDownStart -= OnCountDownStart;
        MatchLogic.StageLoaded -= HandleStageLoaded;
        MatchLogic.OnMatchEnded -= HandleOnMatchEnded;
        PauseMenu.OnGivingUp -= HandleExitGame;
        PauseMenu.OnRestarting -= HandleOnRestarting;
        RemoveAllPanels(true);

        match.DeInitialize();

        // A new feedback panel is instantiated on each Init, so the old instance is destroyed
        // here.
        if (mShotFeedBackPanel != null)
        {
            Destroy(mShotFeedBackPanel.gameObject); // destroy the instance
        }

        StageManager.ClearBlitzMatchData();
    }

    public void HandleOnMatchEnded()
    {
        // Acts only while this state is running, and then leaves for the pre-match state.
        if (isRunning)
        {
            CGDebug.LogWarning("BlitzLogic.HandleOnMatchEnded - isRunning = true", CGDebug.Mask.None, CGDebug.Priority.Mid);
            HandleExitGame();
        }
    }

    /// <summary>
    /// Used by the pre-match state's no-internet popup. The match ends after a two-second delay.
    /// </summary>
    public void ConnectionLost()
    {
        if (match != null)
            match.EndMatchWithDelay(2f);
    }

    /// <summary>
    /// The pause menu's Restart plays the drawn round again, as a career stage re-enters its state.
    /// </summary>
    void HandleOnRestarting()
    {
        fsm.ChangeState("Blitz");
    }

    public void HandleExitGame()
    {
        fsm.ChangeState("Blitz Pre Match");
    }
}
