/*
 * Drives one free-kick run as a small state machine in pFreeKickState: NONE, then LOADING, then
 * SHOWING_FREE_KICK, then NONE again. Start subscribes to the static match and scenario events and
 * loads the rules XML into mData. InitializeFreeKick starts the match, and the event handlers act
 * only while the state is SHOWING_FREE_KICK. ItemCollected adds rewards to mWinnings stage by
 * stage, and HandleOnMatchEnded pays them and resets the run. Update reads the cooldown stored in
 * UserData once a second and pushes it to listeners.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SelneRa
{
	/// <summary>
	/// Runs the free-kick mini-game: loads its rules (free_kick_data.xml), keeps the free-play
	/// cooldown ("MiniGameTimer" in UserData, end time in UTC), starts a FREEKICK match, turns every
	/// card hit into a stage reward and pays the winnings when the match ends.
	/// </summary>
	public class FreeKickManager : MonoBehaviour
	{
		/// <summary>
		/// NONE is idle, LOADING lasts while the match data is fetched, and SHOWING_FREE_KICK lasts
		/// from StartMatch until the match ends; InitializeFreeKick runs only from NONE.
		/// </summary>
		public enum FreeKickState
		{
			NONE = 0,
			LOADING,
			SHOWING_FREE_KICK
		}

		public const string XMLName_FreeKickData = "free_kick_data.xml";
		public const string USRDATA_MiniGameTimer = "MiniGameTimer";
		public const string CONFIG_CoolDownSeconds = "FreeKickCoolDownSeconds";

		/// <summary>
		/// When set, it is used directly and no bundle is loaded; otherwise the match data is
		/// loaded from _MatchDataBundlePath.
		/// </summary>
		public MatchData _FreeKickMatchData;
		public string _MatchDataBundlePath = "freekick.unity3d/FreeKickMatch";
		/// <summary>
		/// FSM state entered to play the match; HandleOnMatchEnded never returns to it.
		/// </summary>
		public string _MatchStateName = "Single Player";
		/// <summary>
		/// Used as the cooldown length in seconds when the config holds no valid integer under
		/// CONFIG_CoolDownSeconds.
		/// </summary>
		public int _DefaultCoolDownSeconds = 86400;
		public GuiPanel _MiniGamePanel;

		/// <summary>
		/// Both timer events get the seconds of cooldown left, 0 when none, once per Update tick.
		/// </summary>
		public event Action<double> onFreeKickTimerUpdate;
		public event Action<double> onMiniGameTimerUpdate;
		/// <summary>
		/// Both activate events get true while on cooldown; they fire on the first tick and
		/// afterwards only when that value flips.
		/// </summary>
		public event Action<bool> OnActivateFreeKick;
		public event Action<bool> OnActivateMiniGame;

		public static FreeKickManager Instance { get; private set; }
		public static bool pIsMiniGame { get; set; }

		public FreeKickState pFreeKickState { get; private set; }
		public bool pPlayingForFree { get; set; }
		public MiniGameStageData pCurrentStageData { get; private set; }

		private FreeKickMiniGameData mData;
		private string mReturnState;
		/// <summary>
		/// Index of the stage the next opened card pays from; it never goes past the last stage.
		/// </summary>
		private int mStage;
		/// <summary>
		/// Tells HandleOnMatchEnded whether to pay the consolation amount instead.
		/// </summary>
		private bool mCardCollected;
		private Dictionary<CurrencyType, int> mWinnings = new Dictionary<CurrencyType, int>();
		private bool mWasOnCoolDown;
		private bool mTimerStateSent;
		/// <summary>
		/// Counts down in unscaled seconds; it starts at 0, so the first Update reports at once.
		/// </summary>
		private float mTickTimer;

		#region Interface

		public bool IsReady()
		{
			// True once the rules XML has deserialised; a failed parse leaves this false.
			return mData != null;
		}

		public int GetRetryCost()
		{
			return mData != null ? mData.RetryCost : 0;
		}

		/// <summary>
		/// Best soft-currency total a run can win: the highest card reward of every stage added up.
		/// </summary>
		public int GetMaximumReward()
		{
			if (mData == null || mData.MiniGameCard == null)
			{
				return 0;
			}
			// Example: stage 0 soft rewards of 10 and 30, stage 1 soft rewards of 50 and 20 give
			// 30 + 50 = 80. A stage whose cards pay only other currencies adds 0, and a card with
			// too few stages is skipped.
			int total = 0;
			for (int stage = 0; stage < GetStageCount(); stage++)
			{
				int best = 0;
				foreach (MiniGameRewardData card in mData.MiniGameCard)
				{
					if (card.StageData != null && stage < card.StageData.Count && card.StageData[stage].Type == CurrencyType.SoftCurrency)
					{
						best = Mathf.Max(best, card.StageData[stage].Reward);
					}
				}
				total += best;
			}
			return total;
		}

		/// <summary>
		/// Starts a free-kick match. A new run clears the stage and the winnings; a free play that is
		/// not on cooldown starts the cooldown.
		/// </summary>
		public void InitializeFreeKick(bool inNewRun = false)
		{
			// Guards against a second start while a match is loading or running.
			if (pFreeKickState != FreeKickState.NONE)
			{
				Log("Free kick already running, ignoring call");
				return;
			}
			// Without inNewRun a later call keeps pCurrentStageData from the last run; mStage and
			// mWinnings were already reset by HandleOnMatchEnded. GetStageData gives null here if
			// the rules are not loaded.
			if (inNewRun || pCurrentStageData == null)
			{
				mStage = 0;
				mCardCollected = false;
				mWinnings.Clear();
				pCurrentStageData = GetStageData(0, 0);
			}
			if (pPlayingForFree)
			{
				// StartCoolDown returns early while a cooldown is still running, so this never
				// extends one.
				StartCoolDown();
			}

			// Remembered so that HandleOnMatchEnded can go back to this state.
			mReturnState = DalvarenFSM.pInstance != null && DalvarenFSM.pInstance.current != null ? DalvarenFSM.pInstance.current.name : null;
			pFreeKickState = FreeKickState.LOADING;
			if (_FreeKickMatchData != null)
			{
				StartMatch(_FreeKickMatchData);
			}
			else
			{
				ResourceManager.Load(_MatchDataBundlePath, OnMatchDataLoaded, ResourceManager.ResourceType.Object);
			}
		}

		/// <summary>
		/// Rewarded-video answer for a free-kick play: a finished video grants the free play, which
		/// starts the cooldown.
		/// </summary>
		public void VideoAdStateHandler(object inSender, AdState inState)
		{
			// Only a video watched to the end counts; a skipped or failed ad starts no cooldown.
			if (inState == AdState.AdCloseFinish)
			{
				if (pPlayingForFree)
				{
					StartCoolDown();
				}
			}
			else
			{
				Log("Video ad ended with " + inState + ", no free kick granted");
			}
		}

		/// <summary>
		/// Collectible callback of a FREEKICK scenario: the card hit opens the current stage's reward,
		/// drawn among the cards by their stage probabilities, and the run moves to the next stage.
		/// </summary>
		public void ItemCollected(List<CollectibleRewards> inRewards, CollectibleType inTypeCollected, Vector3 inPosition, GameObject inObject)
		{
			// Hits outside a running free kick, or before cards are loaded, pay nothing.
			if (pFreeKickState != FreeKickState.SHOWING_FREE_KICK || mData == null || mData.MiniGameCard == null || mData.MiniGameCard.Count == 0)
			{
				return;
			}

			// The card is drawn by weight for this stage and does not depend on which collectible
			// was hit.
			int card = DrawCard(mStage);
			MiniGameStageData data = GetStageData(card, mStage);
			// A drawn card that has no entry for this stage pays nothing and the stage does not
			// advance.
			if (data == null)
			{
				return;
			}
			pCurrentStageData = data;
			mCardCollected = true;
			int current;
			// TryGetValue leaves current at 0 for a currency not yet won.
			mWinnings.TryGetValue(data.Type, out current);
			mWinnings[data.Type] = current + data.Reward;
			Log("Card " + card + " opened at stage " + mStage + ": " + data.Reward + " " + data.Type);
			// With 3 stages, four hits pay from stages 0, 1, 2 and 2; the last stage repeats.
			if (mStage < GetStageCount() - 1)
			{
				mStage++;
			}
		}

		#endregion

		#region Implementation

		void Awake()
		{
			// A second manager removes only its component and leaves the existing Instance in
			// place.
			if (Instance != null && Instance != this)
			{
				Destroy(this);
				return;
			}
			Instance = this;
			// Plays count as free by default; HandleOnMatchEnded sets this back to true.
			pPlayingForFree = true;
		}

		void Start()
		{
			MatchLogic.OnMatchEnded += HandleOnMatchEnded;
			MatchLogic.StageLoaded += HandleOnStageLoaded;
			ScenarioLogic.OnScenarioStart += HandleOnScenarioStart;
			// The loaded text reaches OnXMLLoaded, which fills mData.
			ResourceManager.Load(XMLName_FreeKickData, OnXMLLoaded, ResourceManager.ResourceType.Text, null, true, true);
		}

		void OnDestroy()
		{
			// Only the live instance clears Instance and unsubscribes from the static events.
			if (Instance == this)
			{
				Instance = null;
				MatchLogic.OnMatchEnded -= HandleOnMatchEnded;
				MatchLogic.StageLoaded -= HandleOnStageLoaded;
				ScenarioLogic.OnScenarioStart -= HandleOnScenarioStart;
			}
		}

		void Update()
		{
			// Unscaled time keeps the countdown moving while the game's time scale is 0.
			mTickTimer -= Time.unscaledDeltaTime;
			if (mTickTimer > 0f)
			{
				return;
			}
			mTickTimer = 1f;

			double left = GetCoolDownLeft().TotalSeconds;
			bool onCoolDown = left > 0;
			if (onMiniGameTimerUpdate != null)
			{
				onMiniGameTimerUpdate(left);
			}
			if (onFreeKickTimerUpdate != null)
			{
				onFreeKickTimerUpdate(left);
			}
			// mTimerStateSent forces the first report; after that the activate events fire only
			// when the cooldown starts or ends.
			if (!mTimerStateSent || onCoolDown != mWasOnCoolDown)
			{
				mTimerStateSent = true;
				mWasOnCoolDown = onCoolDown;
				if (OnActivateMiniGame != null)
				{
					OnActivateMiniGame(onCoolDown);
				}
				if (OnActivateFreeKick != null)
				{
					OnActivateFreeKick(onCoolDown);
				}
			}
		}

		TimeSpan GetCoolDownLeft()
		{
			// A missing or unparseable end time counts as no cooldown, so the free kick is
			// available.
			if (!UserData.HasKey(USRDATA_MiniGameTimer))
			{
				return TimeSpan.Zero;
			}
			DateTime end;
			if (!DateTime.TryParse(UserData.GetData(USRDATA_MiniGameTimer).ToString(), null, DateTimeStyles.AdjustToUniversal, out end))
			{
				return TimeSpan.Zero;
			}
			TimeSpan left = end - ServerTime.pCurrentTime;
			// An end time already past is clamped to zero rather than going negative.
			return left.Ticks > 0 ? left : TimeSpan.Zero;
		}

		void StartCoolDown()
		{
			// A running cooldown is left untouched.
			if (GetCoolDownLeft().TotalSeconds > 0)
			{
				return;
			}
			int seconds = GameDataConfig.GetInt(CONFIG_CoolDownSeconds, _DefaultCoolDownSeconds);
			// SpecifyKind marks server time as UTC, so the "o" round-trip format writes it with a
			// Z suffix; GetCoolDownLeft parses it back with AdjustToUniversal.
			DateTime end = DateTime.SpecifyKind(ServerTime.pCurrentTime, DateTimeKind.Utc).AddSeconds(seconds);
			UserData.AddData(USRDATA_MiniGameTimer, end.ToString("o", CultureInfo.InvariantCulture));
			UserData.Save();
			// Forces the next Update to report the new cooldown immediately.
			mTickTimer = 0f;
		}

		void OnMatchDataLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
		{
			// A completed load whose object is not a MatchData falls to the branch below and is
			// treated as a failure.
			if (inEvent == ResourceEvent.COMPLETE && inObject is MatchData)
			{
				StartMatch((MatchData)inObject);
			}
			else if (inEvent != ResourceEvent.PROGRESS && inEvent != ResourceEvent.WARNING && inEvent != ResourceEvent.UNKNOWN)
			{
				LogError("No free-kick match data at " + inURL);
				// Back to NONE, so that InitializeFreeKick can be called again after the failure.
				pFreeKickState = FreeKickState.NONE;
				GuiManager.HideTransitionPanel();
			}
		}

		void StartMatch(MatchData inMatchData)
		{
			// The type is forced to FREEKICK whatever the asset holds, so the match runs as a free
			// kick.
			inMatchData.type = MatchData.Type.FREEKICK;
			StageManager.SetCustomMatchData(inMatchData);
			StageManager.CurrentMatchType = MatchData.Type.FREEKICK;
			pFreeKickState = FreeKickState.SHOWING_FREE_KICK;
			if (DalvarenFSM.pInstance != null)
			{
				DalvarenFSM.pInstance.ChangeState(_MatchStateName);
			}
		}

		/// <summary>
		/// MatchLogic starts no scenario of a FREEKICK match itself: the free kick starts once its stage is there.
		/// </summary>
		void HandleOnStageLoaded()
		{
			// Stage loads of other matches are left to their own flow.
			if (pFreeKickState != FreeKickState.SHOWING_FREE_KICK)
			{
				return;
			}
			MatchLogic match = FindObjectOfType<MatchLogic>();
			if (match != null)
			{
				match.OnCutsceneFinished();
			}
		}

		/// <summary>
		/// Scenario starts of other matches are ignored, so their collectibles stay as they are.
		/// </summary>
		void HandleOnScenarioStart(string inName, bool inClimaxShot)
		{
			if (pFreeKickState != FreeKickState.SHOWING_FREE_KICK)
			{
				return;
			}
			ScenarioLogic scenario = FindObjectOfType<ScenarioLogic>();
			if (scenario != null)
			{
				scenario.SetCollectiblesForFreeKick();
			}
		}

		/// <summary>
		/// Pays the winnings; a run that opened no card gets the consolation share of the best reward.
		/// </summary>
		void HandleOnMatchEnded()
		{
			if (pFreeKickState != FreeKickState.SHOWING_FREE_KICK)
			{
				return;
			}

			// Example: with a maximum reward of 80 and ConsolationPrecentage 25, the soft-currency
			// payout is RoundToInt(20.0) = 20.
			if (!mCardCollected && mData != null)
			{
				mWinnings[CurrencyType.SoftCurrency] = Mathf.RoundToInt(GetMaximumReward() * mData.ConsolationPrecentage / 100f);
			}
			foreach (KeyValuePair<CurrencyType, int> win in mWinnings)
			{
				// Entries of zero or less are not paid.
				if (win.Value > 0)
				{
					UserData.pInstance.AddCurrency(win.Key, win.Value);
				}
			}
			UserData.Save();

			// The reset readies the next run; pCurrentStageData is kept.
			mWinnings.Clear();
			mCardCollected = false;
			mStage = 0;
			pFreeKickState = FreeKickState.NONE;
			pPlayingForFree = true;
			StageManager.ClearCustomMatchData();

			if (DalvarenFSM.pInstance != null)
			{
				// The player goes back to the state saved in InitializeFreeKick, or to MainMenu
				// when there was none or it was the match state itself.
				DalvarenFSM.pInstance.ChangeState(string.IsNullOrEmpty(mReturnState) || mReturnState == _MatchStateName ? "MainMenu" : mReturnState);
			}
			if (pIsMiniGame)
			{
				pIsMiniGame = false;
				MiniGamePopup.ShowMiniGamesPopUp();
			}
		}

		/// <summary>
		/// Returns the longest StageData list among the cards. It reads mData.MiniGameCard without
		/// a null check, so callers check it first.
		/// </summary>
		int GetStageCount()
		{
			int count = 0;
			foreach (MiniGameRewardData card in mData.MiniGameCard)
			{
				if (card.StageData != null)
				{
					count = Mathf.Max(count, card.StageData.Count);
				}
			}
			return count;
		}

		MiniGameStageData GetStageData(int card, int stage)
		{
			// Gives null for a card index out of range, a card without stages, or a stage past
			// that card's list.
			if (mData == null || mData.MiniGameCard == null || card < 0 || card >= mData.MiniGameCard.Count)
			{
				return null;
			}
			List<MiniGameStageData> stages = mData.MiniGameCard[card].StageData;
			return stages != null && stage < stages.Count ? stages[stage] : null;
		}

		int DrawCard(int stage)
		{
			// Each card's weight is the sum of its non-negative Probability entries for this
			// stage, and a card missing the stage weighs 0.
			int[] weights = new int[mData.MiniGameCard.Count];
			int sum = 0;
			for (int i = 0; i < weights.Length; i++)
			{
				MiniGameStageData data = GetStageData(i, stage);
				if (data != null && data.Probability != null)
				{
					foreach (int p in data.Probability)
					{
						weights[i] += Mathf.Max(0, p);
					}
				}
				sum += weights[i];
			}
			// When every weight is 0, card 0 is returned.
			if (sum <= 0)
			{
				return 0;
			}
			// Example: weights [10, 30, 0] give a sum of 40 and a pick in 0..39. A pick of 25 is
			// at least 10, so it becomes 15, which is below 30, and card 1 is returned.
			int pick = UnityEngine.Random.Range(0, sum);
			for (int i = 0; i < weights.Length; i++)
			{
				if (pick < weights[i])
				{
					return i;
				}
				pick -= weights[i];
			}
			return weights.Length - 1;
		}

		void OnXMLLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
		{
			if (inEvent == ResourceEvent.COMPLETE)
			{
				try
				{
					// An exception here leaves mData as it was, null on the first load, and the
					// error is only logged.
					mData = Utilities.DeserializeFromXml<FreeKickMiniGameData>(inObject as string, inURL, true);
					Log(inURL + " deserialised successfully");
				}
				catch (Exception e)
				{
					LogError("Failed to deserialise : " + inURL + " \n " + e.Message);
				}
			}
			else if (inEvent != ResourceEvent.PROGRESS && inEvent != ResourceEvent.WARNING && inEvent != ResourceEvent.UNKNOWN)
			{
				LogError("ERROR!!! Failed to load the xml, " + inURL);
			}
		}

		static void Log(string message)
		{
			CGDebug.Log("FreeKickManager: " + message, CGDebug.Mask.Gameplay, CGDebug.Priority.Low);
		}

		static void LogError(string message)
		{
			Debug.LogError("FreeKickManager: " + message);
		}

		#endregion
	}
}
