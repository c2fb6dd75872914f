/*
 * Drives a match HUD panel that shows either a kicks-left count or a countdown timer for the
 * current quest round. Awake subscribes handlers to match, quest, timer, scenario and
 * state-machine events, and OnDestroy removes the same set. OnEnable picks which counters are
 * visible through HandleLifeStatus, then SetKicksLeft loads the shot budget from the current world
 * tour round. HandleOnKick lowers that budget, and Update copies it into both score labels every
 * frame. OnTimerUpdate handles timer text, warning colour and sound, bar fill and bar colour. The
 * shared mClimaxActivated flag stops kick decrements and visibility changes, and keeps the timer
 * drawing after the quest completes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SelneRa;

public class LifeCountPanel : MonoBehaviour
{
	/// <summary>
	/// Last miss count seen by HandleShotTaken. Comparing it with the current count decides whether
	/// a life is shown or hidden. OnEnable resets it to 0.
	/// </summary>
	public int previousMisses;
	[HideInInspector]
	public bool _isOpen;
	public bool _isPanelOpen;
	
	public Anim3D _LifeAnim;
	public Anim3D _TimerAnim;
	public UILabel _LifeLabel;
	/// <summary>
	/// Seconds remaining at or below which the red warning and looping sound start.
	/// </summary>
	public float _WarningTime = 10;
	/// <summary>
	/// Entries are checked in array order, and the first whose _ToTime.._FromTime range holds the
	/// time sets the bar colour. If none matches, the bar is green.
	/// </summary>
	public TimerBarColorInfo[] _TimerColorInfo;
	public UITweener[] slidePanelAnimation;
	public UITweener[] livesPanelAnimation;
	public UITweener[] lifeAnimations;
	public UILabel scoreLabel;
	public UILabel _BKGScoreLabel;
	public UILabel _TimerText;
	public UILabel _BKGTimerLabel;
	public UISprite scoreLabelBkg;
	public UIProgressBar _TimerBar;
	public CGWidget _Thumb;
	public Anim3D _TimerBarAnim;
	[HideInInspector]
	public int _KicksLeft;
	public string _CollectTimerAnimName = "Timer";
	public string _SecondsText = " Sec";
	/// <summary>
	/// OnEnable also sets this to true. While true, a tick at or below _WarningTime cannot start
	/// the warning, so the first tick at or above it resets the colours and stops the sound before
	/// any warning can begin.
	/// </summary>
	bool mIsInWarning = true;
	UILabel mTimerLabel;
	/// <summary>
	/// Full round duration taken from the round's _Timer in HandleLifeStatus, used as the divisor
	/// for the bar fill.
	/// </summary>
	float mMaxTime;
	bool mClimaxActivated;

	public void Update()
	{
		// Labels are refreshed only while the background score label is active, which
		// HandleLifeStatus sets for kick quests.
		if(_BKGScoreLabel.gameObject.activeSelf && _KicksLeft >= 0)
		{
			scoreLabel.text = _KicksLeft.ToString();
			if (_BKGScoreLabel != null) {
				_BKGScoreLabel.text = _KicksLeft.ToString ();
			}
		}
	}

	public void Awake()
	{
		if(_TimerAnim != null)
			_TimerAnim.gameObject.SetActive(false);
		_TimerAnim._OnAnimationDone.AddListener(HandleOnAnimationDone);
		_LifeAnim._OnAnimationDone.AddListener(HandleOnAnimationDone);
		MatchLogic.OnClimaxActivated += HandleOnClimaxActivated;	
		Singleton<PlayerIOManager>.Instance.fsm.OnStateChange += HandelOnStateChange;
		MatchLogic.OnDeinit += HandleOnMatchEnded;
		StageManager.matchStateData.OnChange += HandleShotTaken;
		QuestManager.OnLifeStatus += HandleLifeStatus;
		QuestTimer.OnTimerUpdate += OnTimerUpdate;
		ScenarioLogic.OnKick += HandleOnKick;
		ScenarioLogic.OnScenarioStart += HandleOnScenarioStart;
	}
				

	/// <summary>
	/// Kicks taken during a climax do not use up the shot budget.
	/// </summary>
	void HandleOnKick ()
	{
		if(!mClimaxActivated)
			_KicksLeft -= 1;
	}

	/// <summary>
	/// Refunds a kick in the first match while Goal.goal is false, for scenario 0
	/// "Scenario_1_Flick" after a miss while the swipe tutorial is unfinished, or for scenario 1
	/// "Scenario_2_Curl" while the bend tutorial is unfinished.
	/// </summary>
	void HandleOnScenarioStart (string scenarioId, bool inClimaxShot)
	{
		if( StageManager.currentMatch == 0 && !Goal.goal )
		{
			if(!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialSwipe_Saga") &&
				StageManager.matchStateData.currentScenario == 0
				&& scenarioId == "Scenario_1_Flick"
				&& StageManager.matchStateData.misses >0 ) {
				_KicksLeft++;
			} else if (!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialBend")
				&& StageManager.matchStateData.currentScenario == 1
				&& scenarioId == "Scenario_2_Curl" ) {
				_KicksLeft++;			
			}
		}
	}

	void HandleOnAnimationDone (Anim3D inAnim3D, string inName)
	{
	}		

	public void HandleOnMatchEnded()
	{
		mClimaxActivated = false;
		_LifeAnim.gameObject.SetActive(false);
	}


	public void HandleOnRetake()
	{
		_KicksLeft ++;
	}

	public void OnEnable()
	{
		// Kick quests pass false, which shows the score labels and hides the timer widgets. Other
		// quests pass true and get the opposite.
		if(!QuestManager.Instance.IsKickQuest())
		{	HandleLifeStatus(true);
		}else{
			HandleLifeStatus(false);
		}

		previousMisses = 0;
		ResetLives ();
		mIsInWarning = true;

		SetKicksLeft();
	}


	/// <summary>
	/// Only a WORLD_TOUR match whose current round index is inside _RoundData and whose round is
	/// SHOOT type sets the budget. In every other case _KicksLeft keeps its value.
	/// </summary>
	void SetKicksLeft()
	{
		if(StageManager.CurrentMatchType == MatchType.WORLD_TOUR)
		{
			MatchData theMatch = StageManager.GetMatch(StageManager.CurrentMatchType);
			if(theMatch != null &&
                (theMatch._QuestData != null && theMatch._QuestData._RoundData != null) )
			{
                List<RoundData> rounds = theMatch._QuestData._RoundData;
				if(rounds.Count > StageManager.pCurrentRound)
				{

					RoundData theRound = rounds[StageManager.pCurrentRound];
					if(theRound._Type == Quest_Type.SHOOT)
					{
						_KicksLeft = theRound._NumberOfShots;
					}
				}
			}
		}
	}

	void HandelOnStateChange()
	{
		// Entering the "Single Player" state reloads the kick budget for the current round.
		if(Singleton<PlayerIOManager>.Instance.fsm.current.name == "Single Player")
		{
			SetKicksLeft();
			PlayClimaxAnimations("BaloonOn");
		}
	}
	/// <summary>
	/// inVal is the seconds left. inWarning allows the warning effects, and inCollected with a
	/// positive inCollectedTimer shows the "+n" collect text.
	/// </summary>
	void OnTimerUpdate (float inVal, int inCollectedTimer, bool inCollected, bool inWarning)
	{
		if(_TimerText)
		{
			// While paused the sound stops and the flag clears, so after resuming below the
			// threshold the warning starts again.
			if(PauseManager.PauseCallCount>0){
				AudioController.Stop("BlitzTimer");
				mIsInWarning=false;
			}else{
				if(inWarning && !QuestManager.Instance.IsQuestCompleted())
				{
					if(inVal <= _WarningTime && !mIsInWarning)
					{
						AudioController.PlaySFX("BlitzTimer", true, "SFX", 1f, 1f, 0f);
						mIsInWarning = true;
		                _TimerText.color = Color.red;
						_TimerBarAnim.Play("LowTime");
		                _BKGTimerLabel.color = Color.red;		
					}else if(inVal >= _WarningTime && mIsInWarning)
					{
						AudioController.Stop("BlitzTimer");
						mIsInWarning = false;
						_TimerText.color = Color.white;
						_BKGTimerLabel.color = Color.white;
					}
					else if(inVal <= 0 )
					{
						AudioController.Stop("BlitzTimer");
					}
				}else{
					mIsInWarning = false;
					_TimerText.color = Color.white;
					_BKGTimerLabel.color = Color.white;
					_TimerBarAnim.PlayDefaultAnim();
					AudioController.Stop("BlitzTimer");
				}	
			}

			if(inVal >=0)
			{
				if(!QuestManager.Instance.IsQuestCompleted() || mClimaxActivated )
				{
					// The time is cut to whole seconds with two digits, so 7.9 shows as "07".
					_TimerText.text = ((int)inVal).ToString("00");
					_BKGTimerLabel.text = ((int)inVal).ToString("00");
				}
			}
		}

		if(!QuestManager.Instance.IsQuestCompleted() || mClimaxActivated )
		{	
			if(_TimerBar != null)
			{
				// For example, 15 seconds left in a 60-second round gives a fill of 0.25.
				_TimerBar.value = inVal/ mMaxTime;
			}
			
			Color theBarColor = Color.green;
			for(int i=0; i<_TimerColorInfo.Length; i++){
				if(inVal <= _TimerColorInfo[i]._FromTime && inVal >= _TimerColorInfo[i]._ToTime)
				{
					theBarColor = _TimerColorInfo[i]._Color;
					break;
				}
			}
			_TimerBar.foregroundWidget.color = theBarColor;
			
			TimeSpan totalTimeSpan = TimeSpan.FromSeconds(inVal);

			if(_Thumb != null)
			{
				// For example, 75 seconds is shown as "01:15".
				_Thumb.SetText(String.Format("{0:00}:{1:00}", totalTimeSpan.Minutes, totalTimeSpan.Seconds), true);
			}

		}

		if(inCollected && inCollectedTimer > 0)
		{
			PlayCollectAnim(inCollectedTimer);
		}
	}	

	void PlayCollectAnim (int inValue)
	{
		if (mTimerLabel == null) {
			if (mTimerLabel != null) {
				mTimerLabel.text = "+" + inValue.ToString ();
			}
		} else {
			mTimerLabel.text = "+" + inValue.ToString ();
		}
	}

	/// <summary>
	/// The shot count replaces the remaining kicks instead of adding to them.
	/// </summary>
	public void OnExtraKicks(int inShots)
	{
		PlayCollectAnim(inShots);
		_KicksLeft = inShots;
	}

	void OnAnimDone(string inName)
	{
	}

	public void PlayClimaxAnimations(string inName = "Baloon")
	{
	}

	void HandleOnClimaxActivated (bool obj)
	{
		mClimaxActivated = obj;
	}

	/// <summary>
	/// Ignored during a climax. When it runs, it also refreshes mMaxTime from the current round
	/// data if there is any.
	/// </summary>
	void HandleLifeStatus (bool inStatus)
	{
		if(mClimaxActivated)
			return;

		if(scoreLabel !=null)
		{
			scoreLabel.gameObject.SetActive(!inStatus);
		}
		if(_BKGScoreLabel !=null)
		{
			_BKGScoreLabel.gameObject.SetActive(!inStatus);
		}
		if(_TimerText)
		{
			_TimerText.gameObject.SetActive(inStatus);
		}
		if(_BKGTimerLabel)
		{
			_BKGTimerLabel.gameObject.SetActive(inStatus);
		}
		if(_TimerBar)
		{
			_TimerBar.gameObject.SetActive(inStatus);
		}
		RoundData theRoundData = QuestManager.Instance.GetRoundData();
		if(theRoundData != null)
		{	mMaxTime = theRoundData._Timer;
		}
	}

	public void HideCounters()
	{
		if(scoreLabel !=null)
		{
			scoreLabel.gameObject.SetActive(false);
		}
		if(_BKGScoreLabel != null)
		{
			_BKGScoreLabel.gameObject.SetActive(false);
		}
		if(_TimerText)
		{
			_TimerText.gameObject.SetActive(false);
		}
		if(_BKGTimerLabel)
		{
			_BKGTimerLabel.gameObject.SetActive(false);
		}
		if(_TimerBar)
		{
			_TimerBar.gameObject.SetActive(false);
		}
	}

	public void ShowingWorldTour(bool inStatus, bool inTimePurchased)
	{
		if(_LifeAnim)
		{
			_LifeAnim.gameObject.SetActive(inStatus);
			if(inStatus)
			{	_LifeAnim.Play("Life");
			}
		}
		if(_LifeLabel)
		{
			// The life label copies whatever the timer label currently shows.
			_LifeLabel.text = _TimerText.text;
		}
	}

	public void OnDisable()
	{
		if(_isOpen){
			HidePanel();
		}
		// Disabling always leaves the lives panel marked as closed.
		ToggleLivesPanelOpen(false);
	}

	public void ToggleLivesPanelOpen(bool direction)
	{
		if (direction){
			_isPanelOpen =true;
		}

		if (!direction){
			_isPanelOpen = false;
		}
	}

	public void ResetLives(){
	}

	public void ShowLife(int x){
	}

	public void HideLife(int x){
	}

	public void ShowPanel(){
	}

	public void HidePanel(){
	}

	/// <summary>
	/// The panel is shown only for 1 to 3 misses. A change of 1 to 2 misses calls ShowLife(2), and
	/// 2 to 1 calls HideLife(2). An unchanged count returns before previousMisses is updated.
	/// </summary>
	void HandleShotTaken (MatchChangeType type)
	{
		if (StageManager.matchStateData.matchScoreRecord.Misses <= 0)
		{
			HidePanel();
			CGDebug.Log("---hide");
		}
		else if (StageManager.matchStateData.matchScoreRecord.Misses >= 4)
		{
			HidePanel();
			CGDebug.Log("---hide");
		}
		else
		{
			ShowPanel();
			CGDebug.Log("---show");
		}

		if(previousMisses == StageManager.matchStateData.matchScoreRecord.Misses) {
				return;
		}
		
		if(previousMisses < StageManager.matchStateData.matchScoreRecord.Misses) {
			ShowLife(StageManager.matchStateData.matchScoreRecord.Misses);
		} else if (previousMisses > StageManager.matchStateData.matchScoreRecord.Misses) {
			HideLife(StageManager.matchStateData.matchScoreRecord.Misses + 1);
		} else {
			CGDebug.Log("This should not be called: life count panel -  handle shot taken");
		}
		
		previousMisses = StageManager.matchStateData.matchScoreRecord.Misses;
	}

	public void Deinit(){
	}

	/// <summary>
	/// The animation listeners and the static and manager events added in Awake are removed here.
	/// </summary>
	void OnDestroy ()
	{
		_TimerAnim._OnAnimationDone.RemoveListener(HandleOnAnimationDone);
		_LifeAnim._OnAnimationDone.RemoveListener(HandleOnAnimationDone);
		MatchLogic.OnClimaxActivated -= HandleOnClimaxActivated;
		Singleton<PlayerIOManager>.Instance.fsm.OnStateChange -= HandelOnStateChange;
		MatchLogic.OnDeinit -= HandleOnMatchEnded;
		StageManager.matchStateData.OnChange -= HandleShotTaken;
		QuestManager.OnLifeStatus -= HandleLifeStatus;
		QuestTimer.OnTimerUpdate -= OnTimerUpdate;
		ScenarioLogic.OnKick -= HandleOnKick;
		ScenarioLogic.OnScenarioStart -= HandleOnScenarioStart;
	}

}
