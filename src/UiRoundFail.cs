/*
 * Runs the panel shown when a round is failed. OnShown fills button labels and costs, starts the
 * out-of-kicks tutorial if it is unfinished, marks the round objectives, and decides from
 * persisted dates and counters whether the video button is enabled. OnClick routes each button:
 * restart checks energy and raises OnRestartRound, give up records a fail reason, out-of-kicks
 * charges hard currency, and the video button requests a rewarded ad. A paid extra, the finished
 * tutorial and a collected video reward all end in OnRewardingKicks, which hides the panel and
 * resumes play with extra kicks or seconds.
 */
using UnityEngine;
using SelneRa;
using System.Collections;
using System;
using System.Globalization;
using System.Collections.Generic;

public class UiRoundFail : PostMatchFailPanel
{
	/// <summary>
	/// Holds the round-progress grid and one Anim3D per round objective. Disable hides every
	/// objective, so OnShown only re-enables as many as the quest has rounds.
	/// </summary>
	[System.Serializable]
	public class RoundData
	{
		public UIGrid _Grid;
		public Color  _CompletedColor = Color.clear;
		public Color  _DisabledColor  = Color.clear;

		public List<Anim3D> _Objectives;

		public void Disable()
		{
			if(_Objectives != null)
			{
				_Objectives.ForEach(p=>{p.gameObject.SetActive(false);});
			}
		}
	}
    public CGWidget _RestartBtn;
	public CGWidget _GiveUpBtn;
	public CGWidget _OutOfKicksBtn;
	public CGWidget _OutOfKickCostWidget;
	public CGWidget _RestartCostWidget;
	public CGWidget _VideoAdBtn;
	public GameObject _UnlimitedEnergy;
	public RoundData _RoundsData;

	public string _KickText = "KICK";
	public string _SecondsText = "SECONDS";
    public static event Action OnGiveUp;
    public static event Action OnRestartRound;
	public static event Action OnStartKicks;

	/// <summary>
	/// Today's count of rewarded videos for the current quest type. OnShown reads it and
	/// OnCollectRewards increments and saves it; while it is 0, OnCollectRewards stamps a new
	/// reward date first.
	/// </summary>
	private int mVideosWatchedCount = 0;
	/// <summary>
	/// Videos watched today for the current match and round. It is reset in OnShown and reloaded
	/// only when the round's stored play date is today.
	/// </summary>
	private int mVideoWatchedPerRoundCount = 0;
	/// <summary>
	/// Persisted UserData key prefixes; the per-round keys get the current match and round
	/// appended.
	/// </summary>
	private const string mVideoPlayedLevel = "VideoPlayedLevel_";
	private const string mLastVideoTimeReward = "LastVidTimeReward";
	private const string mLastVideoKickReward = "LastVidKickReward";
	private const string mVideoKickRewardCount = "VidKickCount";
	private const string mVideoTimeRewardCount = "VidTimeCount";
	private const string mVideoPerRoundCount = "PerRoundCount_";

	protected override void Start()
	{
		base.Start();

		if(_OutOfKicksBtn != null)
		{
			// The loading cursor shows on click begin, and OnClick hides it at its end, covering
			// the purchase or ad request in between.
			UIEventListener.Get(_OutOfKicksBtn.gameObject).onClickBegin += (GameObject inObj) =>
			{
				UiLoadingCursor.Show(true);
			};
			UIEventListener.Get(_OutOfKicksBtn.gameObject).onClick += OnClick;
		}

		if(_RestartBtn != null)
			UIEventListener.Get(_RestartBtn.gameObject).onClick += OnClick;
		if(_GiveUpBtn != null)
			UIEventListener.Get(_GiveUpBtn.gameObject).onClick += OnClick;
		if(_VideoAdBtn != null)
		{
			UIEventListener.Get(_VideoAdBtn.gameObject).onClickBegin += (GameObject inObj) =>
			{
				UiLoadingCursor.Show(true);
			};
			UIEventListener.Get(_VideoAdBtn.gameObject).onClick += OnClick;
		}
	}

	/// <summary>
	/// Shared end point for every way of earning extras. It hides the panel, restores single-player
	/// positioning, adds the amount as kicks or seconds by quest type, clears
	/// QuestTimer.pStartTimer, undoes the mulligan on the match state, and then raises
	/// OnStartKicks.
	/// </summary>
	void OnRewardingKicks(int numberOfKicksRewarded)
	{
		Hide(true);
		
		PlayerModelAligner.Instance.SetPositionMode(PositionMode.SinglePlayer);
		
		SetKicks(QuestManager.Instance.IsKickQuest(), numberOfKicksRewarded);
		
		QuestTimer.pStartTimer = false;
		
		StageManager.matchStateData.UndoMulligan();
		if(OnStartKicks != null)
		{
			OnStartKicks();
		}
	}

	protected override void OnClick(GameObject go)
	{
		// The energy a restart costs for the current round; it is read up front though only the
		// restart branch uses it.
		int numOfLives = StageManager.Instance.GetLivesForCurrentRound(StageManager.currentMatch);
		
		if(_RestartBtn.gameObject == go)
		{
			if(PlayerIOManager.Energy.IsHaveEnergy(numOfLives))
			{
				Hide (true);
				
				if(OnRestartRound != null)
				{
					OnRestartRound();
				}

				// The flag is set only from the second round on: round index 2 sets it, index 0
				// does not.
				if(StageManager.pCurrentRound > 0)
				{
					StageManager.pReduceEnergyForRound = true;
				}

				global::RoundData roundData = QuestManager.Instance.GetRoundData();

				if(roundData != null)
				{
					roundData._FailReason = "restart";
				}

				RecordLevelFailEvent();

			}
			else
			{
				// Without enough energy the store opens instead and nothing is restarted.
				UiShop.ShowUi("Store",string.Empty);

			}

			// Runs whether or not the restart went ahead, selecting the energy sub-tab for
			// UiPurchase.
			UiPurchase._SubTab = CurrencyType.Energy;


		}
		else if(_GiveUpBtn.gameObject == go)
		{			
			Hide(true);

			global::RoundData roundData = QuestManager.Instance.GetRoundData();

			if(roundData != null)
			{
				// Shooting quests fail for lack of moves, and every other type for lack of time.
				if(roundData._Type == Quest_Type.SHOOT)
				{
					roundData._FailReason = "no_moves";
				}
				else
				{
					roundData._FailReason = "no_time";
				}

			}

			if(OnGiveUp != null)
			{
				OnGiveUp();
			}
		}
		else if(_OutOfKicksBtn.gameObject == go)
		{
			//accure cost
			bool costAccured = PlayerIOManager.UserData.SubtractHardCurrency(QuestManager.Instance.GetOutOfKickCost());
			
			
			// SubtractHardCurrency reports whether the charge went through. On false nothing is
			// granted and the hard-currency store opens.
			if(costAccured)
			{
				Hide(true);
				
				// Shots for kick quests, seconds otherwise; the same getters label the button in
				// OnShown.
				int numberOfKicksRewarded = QuestManager.Instance.IsKickQuest() ? QuestManager.Instance.GetOutOfKickShots():QuestManager.Instance.GetOutOfKickTime();

				global::RoundData roundData = QuestManager.Instance.GetRoundData();

				if(roundData != null)
				{
					roundData._ExtraKicksUsedCount++;
				}

				Dictionary<string, object> eventData = new Dictionary<string, object>();
				
				if(QuestManager.Instance.IsKickQuest())
				{
					eventData.Add("extraKicks", QuestManager.Instance.GetOutOfKickCost());
				}
				else
				{
					eventData.Add("extraTime", QuestManager.Instance.GetOutOfKickCost());
				}
				
				eventData.Add("currentRound", StageManager.pCurrentRound);
				eventData.Add("currency_type", CurrencyType.HardCurrency.ToString());
				
				CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._SoftPurchaseEvent, eventData);
				CGAnalyticEventsData.pInstance.RecordCurrencySpentEvent(CurrencyType.HardCurrency, QuestManager.Instance.GetOutOfKickCost(), "RoundFailPanel");
				
				OnRewardingKicks(numberOfKicksRewarded);
			}
			else
			{
				UiShop.LoadStoreWithType(CurrencyType.HardCurrency, true);
			}

		}
		else if(_VideoAdBtn.gameObject == go)
		{
			HandleOnVideoAdBtnClicked();
		}

		// Hides the cursor that the click-begin handlers showed, whichever branch ran.
		UiLoadingCursor.Show(false);
	}
	
	void ShowOutOfEnergyPopUp()
	{
		UiShop.LoadStoreWithType(CurrencyType.Energy, true);

	}

	protected override void OnShown()
	{
		base.OnShown ();

		if(mLevelFailedWidget != null)
		{
			string localizeKey = "roundFailed";
			// Rounds are zero-based, so pCurrentRound 2 shows as round 3 in place of {x}.
			string value = Localization.Get (localizeKey).Replace("{x}", (StageManager.pCurrentRound + 1).ToString());
			mLevelFailedWidget.SetText (value);
		}


		if(_OutOfKicksBtn != null)
		{
			bool isKickQuest = QuestManager.Instance.IsKickQuest();
			
			string buttonTitle = string.Empty;
			
			if(isKickQuest)
			{
				buttonTitle = "+" + QuestManager.Instance.GetOutOfKickShots().ToString() + " " + Localization.Get ("kicks").ToUpper();
			}
			else
			{
				buttonTitle = "+" + QuestManager.Instance.GetOutOfKickTime() + " "+ Localization.Get ("seconds").ToUpper();
			}
			
			_OutOfKicksBtn.SetText(buttonTitle);
			
		}

		if(_OutOfKickCostWidget != null)
		{
			// Until the out-of-kicks tutorial is complete, the button is labelled FREE and the
			// tutorial starts on its collider. Finishing the tutorial grants the extras through
			// HandleOnTutorialFinsihed with no charge.
			if(Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialOutOfKicks"))
			{
				_OutOfKickCostWidget.SetText(QuestManager.Instance.GetOutOfKickCost().ToString());
				_OutOfKickCostWidget.SetSpriteVisibility(true);
			}
			else
			{
				_OutOfKickCostWidget.SetText("FREE");
				_OutOfKickCostWidget.SetSpriteVisibility(false);

				// Removing before adding keeps a single subscription however many times the panel
				// is shown.
				Singleton<TutorialManager>.Instance.OnTutorialFinsihed -= this.HandleOnTutorialFinsihed;
				Singleton<TutorialManager>.Instance.OnTutorialFinsihed += this.HandleOnTutorialFinsihed;

				BoxCollider collider = _OutOfKicksBtn.GetComponent<BoxCollider>();
				Singleton<TutorialManager>.Instance.StartTutorial("TutorialOutOfKicks", true, collider, string.Empty);


			}
		}

		EnergyManager energyManager = EnergyManager.GetInstance();

		if(_RestartCostWidget != null)
		{
			if(energyManager != null)
			{
				// With unlimited energy on, the restart cost is hidden and the unlimited badge is
				// shown instead.
				_RestartCostWidget.gameObject.SetActive(!energyManager.pIsUnlimitedEnergyOn);
				_UnlimitedEnergy.SetActive(energyManager.pIsUnlimitedEnergyOn);
			}

			int numOfLives = StageManager.Instance.GetLivesForCurrentRound(StageManager.currentMatch);
			
			// A count of 0 or less leaves the label's previous text as it was.
			if(numOfLives > 0)
			{
				_RestartCostWidget.SetText(numOfLives.ToString());
			}
		}


		//Quest Panel 
		CGQuestData questData = QuestManager.Instance.GetXMLQuestData();
		if(_RoundsData!=null && questData!=null && questData._RoundData != null && questData._RoundData.Count >= (StageManager.pCurrentRound) )
		{

			// Earlier rounds play Completed, the current round plays its default animation, and
			// later ones are only activated. For example, with three rounds and pCurrentRound 1,
			// index 0 shows completed, 1 animates and 2 just appears.
			for(int i = 0;i < questData._RoundData.Count;i++)
			{
				_RoundsData._Objectives[i].gameObject.SetActive(true);

				if(i == StageManager.pCurrentRound)
				{
					_RoundsData._Objectives[i].PlayDefaultAnim();
				}
				else if(i<StageManager.pCurrentRound)
				{
					_RoundsData._Objectives[i].Play("Completed");
				}
			}


			if(_RoundsData._Grid != null)
			{
				// Repositions after activation so the grid lays out the objectives now visible.
				_RoundsData._Grid.DelayedReposition();
			}
		}

		bool canShowAdPopup = false;
		string lastViedoRewardTime = string.Empty;

		// With no stored reward date the video button is enabled. Otherwise a per-round cap is
		// checked first, then a per-day cap for the quest type.
		if(QuestManager.Instance.IsKickQuest())
		{
			lastViedoRewardTime = (string)UserData.GetData(mLastVideoKickReward, string.Empty);
		}
		else
		{
			lastViedoRewardTime = (string)UserData.GetData(mLastVideoTimeReward, string.Empty);
		}

		// Reset on every show so counts from an earlier showing never reach OnCollectRewards.
		mVideosWatchedCount = 0;
		mVideoWatchedPerRoundCount = 0;

		string playedLevelTime = (string)UserData.GetData(mVideoPlayedLevel + StageManager.currentMatch + StageManager.pCurrentRound, string.Empty);
		
		if(string.IsNullOrEmpty(lastViedoRewardTime))
		{
			canShowAdPopup = true;
		}
		else
		{
			if(!string.IsNullOrEmpty(playedLevelTime))
			{
				DateTime oldPlayedTime;
				DateTime.TryParse(playedLevelTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out oldPlayedTime);
				// Only calendar dates are compared, so any earlier time on the same server day
				// gives Days 0.
				TimeSpan difference = ServerTime.pCurrentTime.Date.Subtract(oldPlayedTime.Date);
				
				if(difference.Days == 0)
				{
					mVideoWatchedPerRoundCount  = (int)UserData.GetData(mVideoPerRoundCount + StageManager.currentMatch + "." + StageManager.pCurrentRound, 0);
					// Reaching VideosPerLevel for this round today disables the button and skips
					// the daily check entirely.
					if(mVideoWatchedPerRoundCount >= GameDataConfig.GetInt("VideosPerLevel", 0))
					{
						WatchAdStatus (false);
						return;
					}
				}
			}

			DateTime outDateTime;
			DateTime.TryParse(lastViedoRewardTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out outDateTime);
			TimeSpan timeDifference = ServerTime.pCurrentTime.Date.Subtract(outDateTime.Date);
			
			VideoRewardTypes adTypes = QuestManager.Instance.IsKickQuest() ? VideoRewardTypes.Shot : VideoRewardTypes.Time;
			
			// On the same day the button is enabled while the count stays under the daily maximum.
			// For example, 2 watched against a maximum of 3 enables it, but 3 does not. A later
			// day enables it outright, and a negative Days leaves it disabled.
			if(timeDifference.Days == 0)
			{
				if(QuestManager.Instance.IsKickQuest())
				{
					mVideosWatchedCount = (int)UserData.GetData(mVideoKickRewardCount, 0);
				}
				else
				{
					mVideosWatchedCount = (int)UserData.GetData(mVideoTimeRewardCount, 0);
				}

				if(mVideosWatchedCount < CGAdManager.GetMaxRewardsAdsPerDay(adTypes))
				{
					canShowAdPopup = true;
				}
			}
			else if(timeDifference.Days > 0)
			{
				canShowAdPopup = true;
			}
		}
		

		WatchAdStatus(canShowAdPopup);
	}

	void WatchAdStatus(bool inStatus)
	{
		// Without a QuestManager the video button is disabled whatever inStatus says.
		if(QuestManager.Instance != null)
		{
			if(_VideoAdBtn != null)
			_VideoAdBtn.SetDisabled(!inStatus);
		}
		else
		{
			if(_VideoAdBtn != null)
			_VideoAdBtn.SetDisabled(true);
		}
 	}
	
	private void HandleOnTutorialFinsihed(Tutorial obj)
	{	
		// Only the out-of-kicks tutorial counts. Its finish grants the extras free and
		// unsubscribes, so later tutorials do not reach this.
		if(obj != null && obj.name == "TutorialOutOfKicks")
		{
			Hide(true);
			
			if(Singleton<TutorialManager>.Instance != null)
			{
				Singleton<TutorialManager>.Instance.OnTutorialFinsihed -= this.HandleOnTutorialFinsihed;
			}
			
			if(QuestManager.Instance != null)
			{
				int numberOfKicksRewarded = QuestManager.Instance.IsKickQuest() ? QuestManager.Instance.GetOutOfKickShots():QuestManager.Instance.GetOutOfKickTime();
				
				OnRewardingKicks(numberOfKicksRewarded);
				
			}
		}
	}

	public void HandleOnVideoAdBtnClicked()
	{
		// When offline, the cursor stays up for half a second before the no-internet popup, which
		// then hides it.
		if(ConnectivityMonitor.pIsInternetAvailable)
		{
			VideoRewardTypes adTypes = QuestManager.Instance.IsKickQuest() ? VideoRewardTypes.Shot : VideoRewardTypes.Time;
			RenbevikAdManager.ShowRewardAds(adTypes, VideoAdStateHandler, "OutOfKicksPanel");
		}
		else
		{
			UiLoadingCursor.Show(true);
			StartCoroutine(PopupNoInternet(0.5f));
		}
	}
	
	IEnumerator PopupNoInternet(float inDelay)
	{
		yield return new WaitForSeconds(inDelay);
		
		GuiManager.ShowNoInternetPopUp(null);
		
		UiLoadingCursor.Show(false);
	}

	#region Video Ad

	void VideoAdStateHandler(object inSender, AdState inState)
	{
		// The reward popup appears only after the ad has closed, and collecting from it calls
		// OnCollectRewards.
		if(inState == AdState.AdCloseFinish)
		{
			VideoRewardTypes adTypes = QuestManager.Instance.IsKickQuest() ? VideoRewardTypes.Shot : VideoRewardTypes.Time;

			int kickValue = CGAdManager.GetRewardValueForType(adTypes);
			
			Singleton<GuiManager>.Instance._VideoRewardPopupPanel.ShowRewardPopup(adTypes, kickValue, Localization.Get(CGAdManager.pVideoRewardsText), OnCollectRewards);
			
			if(_ScenarioLogic._LifeCountPanel._LifeLabel != null)
			{
				_ScenarioLogic._LifeCountPanel._LifeLabel.text = "+ " + kickValue + " Sec";
			}
		}
		else if(inState == AdState.AdFailedToLoad)
		{
			CGDebug.Log("Failed to load the video ad", CGDebug.Mask.None);
		}
	}

	void OnCollectRewards()
	{
		// The daily and per-round dates are written only for the first video counted, so they mark
		// when the current counting window began.
		if(mVideosWatchedCount == 0)
		{
			if(QuestManager.Instance.IsKickQuest())
			{
				UserData.AddData(mLastVideoKickReward, ServerTime.pCurrentTime.ToString(CultureInfo.InvariantCulture));
			}
			else
			{
				UserData.AddData(mLastVideoTimeReward, ServerTime.pCurrentTime.ToString(CultureInfo.InvariantCulture));
			}

		}
		if(mVideoWatchedPerRoundCount == 0)
		{
			UserData.AddData(mVideoPlayedLevel + StageManager.currentMatch + StageManager.pCurrentRound, ServerTime.pCurrentTime.ToString(CultureInfo.InvariantCulture));
		}
		
		// Both counters are incremented and stored before the reward is granted, and Save runs
		// after every key is updated.
		mVideoWatchedPerRoundCount++;
		UserData.AddData(mVideoPerRoundCount + StageManager.currentMatch + "." + StageManager.pCurrentRound, mVideoWatchedPerRoundCount);

		mVideosWatchedCount++;

		
		if(QuestManager.Instance.IsKickQuest())
		{
			UserData.AddData(mVideoKickRewardCount, mVideosWatchedCount);
		}
		else
		{
			UserData.AddData(mVideoTimeRewardCount, mVideosWatchedCount);
		}	

		UserData.Save();
		
		VideoRewardTypes adTypes = QuestManager.Instance.IsKickQuest() ? VideoRewardTypes.Shot : VideoRewardTypes.Time;

		int numberOfKicksRewarded = CGAdManager.GetRewardValueForType(adTypes);
		
		OnRewardingKicks(numberOfKicksRewarded);

		RecordAdEvent();

		// Counts ads viewed on the round's data alongside the fail reasons and extra kicks
		// recorded above.
		if(QuestManager.Instance.GetRoundData() != null)
		{
			QuestManager.Instance.GetRoundData()._NumberOfAdsViewed++;
		}

	}
	
	void RecordAdEvent()
	{
		Dictionary<string, object> eventData = new Dictionary<string, object>();
		
		CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._AdsWatchedForSaga, eventData);
	}
	#endregion
	public void OnClose()
	{	
		Hide(true);
		OnGiveUp ();
	}
	
	void OnDisable()
	{
		// Hides every objective on disable, so the next OnShown starts with none active.
		_RoundsData.Disable();
	}
}
