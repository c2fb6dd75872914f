/*
 * Runs the in-match scoreboard HUD for knockout matches. ShowHud loads the panel once, or reuses
 * the live instance, and Show picks the two-player or four-player layout from the player count,
 * then binds each slot to a tournament player. Each slot listens to its player's shot-completed
 * event and the match's leading-score event, and updates the score, combo multiplier badge,
 * on-fire bar and rank. Update redraws the timer each frame while the match runs. In four-player
 * mode it also reorders slot widgets after a delay, once the shared _ShotTaken flag is set. The
 * nested slot classes read the HUD's private match, layout and booster state through the singleton
 * instance.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using SelneRa;
using SelneRa.UI;
using SelneRa.Gameplay;
using SelneRa.Gameplay.Achievements;
using SelneRa.SoccerHeroes.Gameplay.Booster;
using SelneRa.UI.HUD;

/// <summary>
/// Only one instance is reached, through GuiSingleton&lt;UiHudOneVsOne&gt;.Instance. The nested
/// classes have no reference of their own to the HUD and go through that instance. ResetPlayerInfo
/// reads it without a null check, so slots are expected to be bound only while the instance exists.
/// </summary>
public class UiHudOneVsOne : GuiSingleton<UiHudOneVsOne>
{
    [System.Serializable]
    public class UiHudPlayers
    {
        public GameObject _ParentGO;
        public Anim3D _TimerBarAnim;
        public UIProgressBar _TimerBar;
        public UILabel _Timer;
        public UIWidget _ProgressBarThumb;
        public UiPlayerInfo[] _PlayersInfo;
    }

    [System.Serializable]
    public class UiMultiplierAnim
    {
        public GameObject _ParentGO;
        public Anim3D _MultiplierAnimComp;
        public CGWidget _CurrentMultiplierText;
        public CGWidget _Booster;
        public GameObject _Max;
        /// <summary>
        /// Last multiplier drawn. It starts at 0, so the first call with 1 still writes "1x" and
        /// hides the badge instead of being skipped as a repeat.
        /// </summary>
        private int mCurrentMultiplier;

        /// <summary>
        /// A call with the value already shown does nothing. A higher value plays Show and a lower
        /// one plays Shake, so going from 3 to 2 shakes the badge. Values of 1 or less hide the
        /// whole badge. A missing parent or label makes the call a no-op, and then the stored value
        /// is not updated either.
        /// </summary>
        public void UpdateMultiplier(int inMultiplier)
        {
            if (_ParentGO != null && _CurrentMultiplierText != null &&
                inMultiplier != mCurrentMultiplier)
            {
                _CurrentMultiplierText.SetText(inMultiplier.ToString() + "x", true);

                if (inMultiplier > 1)
                {
                    _ParentGO.SetActive(true);

                    if (inMultiplier > mCurrentMultiplier)
                    {
                        _MultiplierAnimComp.Play("Show");
                    }
                    else
                    {
                        _MultiplierAnimComp.Play("Shake");
                    }

                    // Compares against the scoring system's cap. If that cap is 5, a value of 5
                    // shows the max marker and hides the booster label, and 4 does the reverse.
                    bool maxMultiplierAchieved = (inMultiplier == ScoringSystem.GetMaxComboAllowed());
                    if (_Max != null)
                    {
                        _Max.gameObject.SetActive(maxMultiplierAchieved);
                    }   

                    // The booster label is only toggled while the HUD's combo-booster flag is on.
                    // While the flag is off, its visibility is left to Show and
                    // OnBoosterActivated.
                    if(_Booster != null && GuiSingleton<UiHudOneVsOne>.Instance != null &&
                        GuiSingleton<UiHudOneVsOne>.Instance.mIsComboBoosterOn)
                    {
                        _Booster.gameObject.SetActive(!maxMultiplierAchieved);
                    }
                }
                else
                {
                    _ParentGO.SetActive(false);
                }

                mCurrentMultiplier = inMultiplier;
            }
        }
    }

    /// <summary>
    /// Adds no fields. Its runtime type is what GetType checks across the HUD use to tell the
    /// two-player layout from FourPlayersInfo.
    /// </summary>
    [System.Serializable]
    public class TwoPlayersInfo : UiHudPlayers
    {

    }

    /// <summary>
    /// Four-player layout. Slot widgets are moved between rank slots as standings change. A
    /// separate UiPlayerInfo shows only the local player's rank and leading state.
    /// </summary>
    [System.Serializable]
    public class FourPlayersInfo : UiHudPlayers
    {
        /// <summary>
        /// Position i receives the slot widget of the player sorted into place i by UpdateRanks.
        /// </summary>
        public GameObject[] _RankSlots;
        public UiPlayerInfo _PlayerInfo;
        /// <summary>
        /// Seconds between rank reorders. UpdateRanks copies it into pRankUpdateDelay after each
        /// reorder.
        /// </summary>
        public float _RankUpdateDelay;
        public float _TweenDuration = 0.45f;


        /// <summary>
        /// Countdown that Update lowers by the frame time. Ranks reorder once it reaches zero or
        /// below and a shot has been taken.
        /// </summary>
        private float mRankUpdateDelay;

        public float pRankUpdateDelay
        {
            set { mRankUpdateDelay = value; }
            get { return mRankUpdateDelay; }
        }
    }

    [System.Serializable]
    public class UiPlayerInfo
    {
        public UIWidget _ParentWidget;
        public UILabel _Name;
        public UILabel _Score;
        public CGProgressTweener _OnFireProgress;
        public UITexture _Country;        
        public UiMultiplierAnim _MultiplierComponent;
        public UIProfilePicture2D _ProfilePic;
        public Anim3D _LeadingAnim;
        public UILabel _ChallengeInfoText;
        public UILabel _Rank;
        public UITweener _RankChangeAnim;

        /// <summary>
        /// Zero-based rank. HandleOnLeadingPlayerChange writes it, and in four-player mode
        /// UpdateRanks sorts slots by it and displays it plus one.
        /// </summary>
        [HideInInspector]
        public int _CurrentRank;
        public Transform _ShotFeedbackMarker;

        private KOTournamentPlayer mPlayerAssigned;
        private HudOpponentShotFeedback mShotFeedback;
        /// <summary>
        /// Multiplier this slot displays. When the on-fire bar fills, it can run one step ahead of
        /// the player's own multiplier.
        /// </summary>
        private int mCurrentMultiplier = 1;
        /// <summary>
        /// Static, so all slots share it. The first leading-score change sets it and
        /// ResetPlayerInfo clears it. Update reorders four-player ranks only while it is true.
        /// </summary>
        public static bool _ShotTaken = false;

        /// <summary>
        /// Searches the slot's children on every read, which is why SetPlayerInfo reads it once
        /// into a local.
        /// </summary>
        private UIHUDPlayerReachabilityIndicator pUIPlayerReachabilityIndicator
        {
            get { return _ParentWidget.gameObject.GetComponentInChildren<UIHUDPlayerReachabilityIndicator>(); }
        }
        /// <summary>
        /// Looks the icon up by child path on each read and yields null when that child is absent.
        /// Callers treat a missing icon as "not defaulted".
        /// </summary>
        private GameObject pDefaultedIcon
        {
            get
            {
                Transform defaulteeIconTransform = _ParentWidget.transform.Find("Sprite - Ring/DefaultedPlayerIcon");
                return (defaulteeIconTransform != null ? defaulteeIconTransform.gameObject : null);
            }
        }


        /// <summary>
        /// Creates opponent shot feedback only for slots that have a marker. Awake calls this for
        /// opponent slots only, so the local slot never gets one.
        /// </summary>
        public void Init(GameObject shotFeedbackTemplate)
        {
            if(_ShotFeedbackMarker != null)
            {
                mShotFeedback = Utilities.Instantiate<HudOpponentShotFeedback>(shotFeedbackTemplate, "OpponentShotFeedback", _ShotFeedbackMarker);
                mShotFeedback.gameObject.SetActive(true);
            }            
        }       

        /// <summary>
        /// Detaches the previous player's shot handler and the current match's leading-score
        /// handler before attaching new ones, so rebinding a slot each match does not stack
        /// duplicate handlers. A defaulted player gets the reachability indicator disabled and the
        /// defaulted icon shown.
        /// </summary>
        public void SetPlayerInfo(KOTournamentPlayer player, bool hasDefaulted = false)
        {
            if (mPlayerAssigned != null)
            {
                mPlayerAssigned.OnShotCompleted -= OnPlayerShotCompleted;
                if(GuiSingleton<UiHudOneVsOne>.Instance != null && GuiSingleton<UiHudOneVsOne>.Instance.mCurrentMatch != null)
                {
                    GuiSingleton<UiHudOneVsOne>.Instance.mCurrentMatch.OnLeadingPlayerScoreChange -= HandleOnLeadingPlayerChange;
                }
            }
            
            mPlayerAssigned = player;
            mPlayerAssigned.OnShotCompleted += OnPlayerShotCompleted;

            if (GuiSingleton<UiHudOneVsOne>.Instance != null && GuiSingleton<UiHudOneVsOne>.Instance.mCurrentMatch != null)
            {
                GuiSingleton<UiHudOneVsOne>.Instance.mCurrentMatch.OnLeadingPlayerScoreChange += HandleOnLeadingPlayerChange;
            }

            UIHUDPlayerReachabilityIndicator reachabilityIndicator = pUIPlayerReachabilityIndicator;
            if (reachabilityIndicator != null)
            {
                reachabilityIndicator.Init(player);
                reachabilityIndicator.enabled = !hasDefaulted;
            }

            GameObject defaultedPlayerIcon = pDefaultedIcon;
            if (defaultedPlayerIcon != null)
            {
                defaultedPlayerIcon.SetActive(hasDefaulted);
            }

            // Must come after mPlayerAssigned is set, because the reset reads the name, avatar,
            // score and country from it.
            ResetPlayerInfo();
        }

        /// <summary>
        /// Walks the score dictionary in its enumeration order and counts dense ranks. Entries with
        /// negative scores are skipped, and the rank goes up only when the score differs from the
        /// previous entry. For scores enumerated as 30, 30, 10 the ranks are 0, 0, 1, shown as "1",
        /// "1", "2". The walk stops at the entry whose buddy code matches this slot's player.
        /// </summary>
        private void HandleOnLeadingPlayerChange(Dictionary<KOTournamentPlayer, int> inPlayerScores)
        {
            if (!_ShotTaken)
            {
                _ShotTaken = true;
            }

            if (mPlayerAssigned != null && GuiSingleton<UiHudOneVsOne>.Instance != null)
            {
                int rank = -1;
                int scoreToCompare = -1;
                foreach (KeyValuePair<KOTournamentPlayer, int> playerScoreInfo in inPlayerScores)
                {
                    if(playerScoreInfo.Value >= 0)
                    {
                        if(scoreToCompare != playerScoreInfo.Value)
                        {
                            scoreToCompare = playerScoreInfo.Value;
                            rank++;
                        } 

                        if (mPlayerAssigned.BuddyCode == playerScoreInfo.Key.BuddyCode)
                        {
                            // In four-player mode the rank is only stored. UpdateRanks displays it
                            // later on its delay, so the layout does not jump on every score.
                            bool isFourPlayerMode = GuiSingleton<UiHudOneVsOne>.Instance.mCurrentPlayersInfo.GetType() == typeof(FourPlayersInfo);
                            if (isFourPlayerMode)
                            {
                                _CurrentRank = rank;
                                return;
                            }
                            else
                            {
                                if (_Rank != null && _RankChangeAnim != null)
                                {
                                    // Plays the rank-change tween only when the new rank's digits
                                    // are not already in the label. Right after a reset the label
                                    // is "-", so the first rank of 1 always animates.
                                    if(!_Rank.text.Contains((rank + 1).ToString()))
                                    {
                                        _RankChangeAnim.enabled = true;
                                        _RankChangeAnim.ResetToBeginning();
                                        _RankChangeAnim.PlayForward();
                                    }                                    
                                    _Rank.text = (rank + 1).ToString();
                                }

                                bool isPlayerLeading = rank == 0;
                                if (_LeadingAnim != null)
                                {
                                    if (!isPlayerLeading)
                                    {
                                        _LeadingAnim.Stop();
                                        _LeadingAnim.Play("Reset");
                                    }
                                    else
                                    {
                                        // Restarts the leading animation only if it is not already
                                        // running, so repeated score events while leading do not
                                        // restart it from the beginning.
                                        if(!_LeadingAnim.IsPlaying(_LeadingAnim._DefaultAnim))
                                        { 
                                            _LeadingAnim.PlayDefaultAnim();
                                        }
                                    }
                                }

                                _CurrentRank = rank;
                            }
                        }                        
                    }
                }
            }
        }

        public KOTournamentPlayer GetPlayerAssigned()
        {
            return mPlayerAssigned;
        }

        /// <summary>
        /// Returns the slot to its match-start state: full opacity, fresh name, score and avatar,
        /// reset animations, rank "-" and multiplier 1. The multiplier badge is reset only when an
        /// on-fire bar is present.
        /// </summary>
        private void ResetPlayerInfo()
        {
            if (_ParentWidget != null)
            {
                _ParentWidget.alpha = 1;
            }
            if (_Name != null)
            {
                _Name.text = mPlayerAssigned.IsLocal ? Localization.Get("you") : mPlayerAssigned.Name;
            }
            if (_ProfilePic != null)
            {
                _ProfilePic.SetTexture(mPlayerAssigned.pAvatarPicture);
            }
            if (_Score != null)
            {
                _Score.text = mPlayerAssigned.Score.ToString();
            }
            if (_OnFireProgress != null)
            {
                _OnFireProgress.Reset();
                // A multiplier of 1 hides the badge, because UpdateMultiplier hides it for values
                // of 1 or less.
                _MultiplierComponent.UpdateMultiplier(1);
            }
            if (_Country != null)
            {
                _Country.mainTexture = mPlayerAssigned.GetCountry();
            }
            if (_LeadingAnim != null)
            {
                _LeadingAnim.Stop();
                _LeadingAnim.Play("Reset");
            }
            if (_ChallengeInfoText != null)
            {
                _ChallengeInfoText.gameObject.SetActive(false);
            }
            if(_Rank != null)
            {
                _Rank.text = "-";
            }
            if (_RankChangeAnim != null)
            {
                _RankChangeAnim.enabled = false;
            }
            mCurrentMultiplier = 1;

            if(_RankChangeAnim != null)
            {
                _RankChangeAnim.enabled = false;
            }
            if (GuiSingleton<UiHudOneVsOne>.Instance.mCurrentPlayersInfo != null &&
                 GuiSingleton<UiHudOneVsOne>.Instance.mCurrentPlayersInfo.GetType() == typeof(FourPlayersInfo))
            {
                FourPlayersInfo info = GuiSingleton<UiHudOneVsOne>.Instance.mCurrentPlayersInfo as FourPlayersInfo;
                // In four-player mode, the local rank display and any slot still holding a
                // negative rank start at last place. With four slots that is rank 3, shown as "4".
                info._PlayerInfo._CurrentRank = info._PlayersInfo.Length -1;
                if (info._PlayersInfo != null)
                {
                    info._PlayersInfo.ToList().ForEach(p =>
                    {
                        if (p != null && p._CurrentRank < 0)
                        {
                            p._CurrentRank = info._PlayersInfo.Length - 1;
                        }
                    });
                }
            }

            if (mShotFeedback != null)
            {
                mShotFeedback.SetToDefault();
            }

            // Clears the shared flag so that four-player ranks stay still until the next
            // leading-score change.
            _ShotTaken = false;
        }        

        /// <summary>
        /// Runs when this slot's player finishes a shot. It refreshes the score label and plays
        /// opponent shot feedback unless the defaulted icon is showing. Then it advances or drains
        /// the on-fire bar and updates the multiplier badge to match.
        /// </summary>
        private void OnPlayerShotCompleted(KOTournamentPlayer player, int score)
        {
            if (_Score != null)
            {
                _Score.text = player.Score.ToString();
            }

            if (player.IsLocal == false)
            {
                if(mShotFeedback != null)
                {
                    if(pDefaultedIcon == null || !pDefaultedIcon.activeInHierarchy)
                    { 
                        mShotFeedback.OnShotComplete(score, player.GetCurrentMultiplier(), 
                                         GuiSingleton<UiHudOneVsOne>.Instance.mCurrentPlayersInfo == GuiSingleton<UiHudOneVsOne>.Instance._4Players,
                                         player.Score);
                    }
                }
            }

            // The bar only moves while the displayed multiplier is below the cap. A miss, with a
            // score of 0, always passes and sends the bar back to 0.
            if (_OnFireProgress != null && (mCurrentMultiplier < ScoringSystem.GetMaxComboAllowed() || score == 0))
            {
                float from = _OnFireProgress.Value;
                float to = 0;
                if(score > 0)
                {
                    // The bar shows the fractional progress toward the next multiplier. A progress
                    // value of 2.6 with multiplier 2 gives 0.6.
                    to = player.GetMultiplierProgressValue() - player.GetCurrentMultiplier();
                }
                // Treats 0.999 and above as full, to absorb float error. With progress 3.0 and
                // multiplier 2, the target is 1.0 and the badge shows 3 at once. If 3 is the cap,
                // the max-combo achievements are also recorded.
                if (to >= 1 - 0.001)
                {
                    mCurrentMultiplier = player.GetCurrentMultiplier() + 1;
                    if (mCurrentMultiplier == ScoringSystem.GetMaxComboAllowed())
                    {
                        CGAchievementManager.SetAchievement(AchievementType.MaxComboOnce, 1);
                        CGAchievementManager.SetAchievement(AchievementType.MaxComboMultipleTimes, 1);
                    }
                }
                else
                {
                    mCurrentMultiplier = player.GetCurrentMultiplier();
                }

                _MultiplierComponent.UpdateMultiplier(mCurrentMultiplier);

                // Skips the tween when the bar would stay at zero, which happens on a miss with an
                // already empty bar.
                if (from > 0 || to > 0)
                {
                    // Removes earlier finish callbacks first, so only OnFireProgressFinished runs
                    // when this tween ends.
                    _OnFireProgress.onFinished.ForEach(d =>
                    {
                        if (d != null)
                        {
                            _OnFireProgress.RemoveOnFinished(d);
                        }
                    });
                    _OnFireProgress.PlayTween(from, to).AddOnFinished(OnFireProgressFinished);
                    // Resizes the thumb to the new target through the HUD, because the thumb
                    // belongs to the active layout rather than to the slot.
                    GuiSingleton<UiHudOneVsOne>.Instance.UpdateThumbSize(_OnFireProgress);
                }
            }            
        }

        /// <summary>
        /// After a tween that filled the bar below the cap, it restarts the bar from 0 to the
        /// leftover progress. With progress 3.4 and displayed multiplier 3, it plays 0 to 0.4 and
        /// shrinks the thumb to zero.
        /// </summary>
        private void OnFireProgressFinished()
        {
            if(_OnFireProgress._To >= 1-0.001 && mCurrentMultiplier < ScoringSystem.GetMaxComboAllowed())
            {
                float to = mPlayerAssigned.GetMultiplierProgressValue() - mCurrentMultiplier;
                _OnFireProgress.Reset();
                _OnFireProgress.PlayTween(0, to).AddOnFinished(OnFinishedResetting);
                GuiSingleton<UiHudOneVsOne>.Instance.ResetThumb();
            }

            // While the combo booster is on, its sprite is shown only when the bar holds some
            // progress.
            if(GuiSingleton<UiHudOneVsOne>.Instance.mIsComboBoosterOn)
            { 
                _MultiplierComponent._Booster._Sprite.gameObject.SetActive(_OnFireProgress.Value > 0);
            }
        }

        /// <summary>
        /// Ends the chain by dropping every finish callback, so the leftover tween triggers no
        /// further refill.
        /// </summary>
        private void OnFinishedResetting()
        {
            _OnFireProgress.onFinished.ForEach(d =>
            {
                if (d != null)
                {
                    _OnFireProgress.RemoveOnFinished(d);
                }
            });
        }
    }

    /// <summary>
    /// Static hook that OnQuitMatch invokes when the pause group reports a quit.
    /// </summary>
    public static Action OnExitGameButtonCallback;

    /// <summary>
    /// Describes the absent opponent in a one-player challenge. Show uses it to fill slot 1 when
    /// the match has a single player.
    /// </summary>
    public class ChallengerInfo
    {
        public string _Name;
        public string _Country;
        public int _ScoreToBeat;
        public CGChallengeData.ChallengeState _ChallengeState;
        public string _UUID;
    }

    /// <summary>
    /// Static, and Show reads it without a null check whenever the match has one player, so it must
    /// be set before such a match is shown.
    /// </summary>
    public static ChallengerInfo mChallengerInfo;

    public TwoPlayersInfo _2Players;
    public FourPlayersInfo _4Players;

    public UILabel _Reward;
    public UILabel _TournamentRound;
    public GameObject _TimesUpObject;
    public GameObject _MatchTied;
    public GameObject _HudBase;
    public Color _TimerBarColorOnBegin = Color.white;
    public Color _TimerBarColorOnMid = Color.yellow;
    public Color _TimerBarOnLastSeconds = Color.red;
    public CGWidget _ExtraTime;

    public MultiplayerShotFeedback _PlayerShotFeedback;

    private KOTournamentStageMatch mCurrentMatch;
    /// <summary>
    /// Loaded from the match in Show and lowered each frame in Update until it reaches zero.
    /// </summary>
    private float mCountDownDuration = 100.0f;       
    public Action OnTimesUpShown, OnMatchResultShown, OnExtraTimeShown;

    public GameObject _OpponentShotFeedbackTemplate;

    public PowerUpPanel _PowerupPanel;
    public CGWidget _BoosterToolTip;
    public Vector3 _BoosterToolTipLocalPos = Vector3.zero;
    public int _MaxMatchesToShowToolTip = 4;
    public CGWidget _2PlayersComboToolTip;
    public CGWidget _4PlayersComboToolTip;
    public float _ComboToolTipHideDelay = 5.3f;
    public Texture _DefaultTexture;

    /// <summary>
    /// Latch for the timer-bar thresholds. It is 1 at the start, 0.5 after the mid colour and 0.19
    /// after low time, so each colour change and the warning sound fire once per match.
    /// </summary>
    private float mTimerColorChangeChecker = 1;
    /// <summary>
    /// Either _2Players or _4Players. Show chooses it, and Update, the timer and the slot classes
    /// all read it.
    /// </summary>
    private UiHudPlayers mCurrentPlayersInfo;
    /// <summary>
    /// Number of times-up animations still playing. When it falls to zero, OnTimesUpShown fires.
    /// </summary>
    private int mAnimPlayedCount;
    /// <summary>
    /// Set when a quit is requested. ShowTimesUp uses it to close the quit popup when time runs
    /// out.
    /// </summary>
    private bool mIsQuitPopIsOn = false;
    private Anim3D[] mTimesUpAnims;
    /// <summary>
    /// Cleared by Show and set when a combo booster is activated. UpdateMultiplier and
    /// OnFireProgressFinished read it to decide whether the booster label shows.
    /// </summary>
    private bool mIsComboBoosterOn = false;
    /// <summary>
    /// Gates the elapsed-time analytics. The 30, 45 and 60 second events are sent only after the 15
    /// second one.
    /// </summary>
    private bool sentMinTimer = false;

    /// <summary>
    /// Sets up opponent shot feedback for slot 1 of the two-player layout and for slots 1 and up of
    /// the four-player layout, while slot 0 stays local. It also subscribes to powerup activation,
    /// which OnDestroy removes.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        if (_TimesUpObject != null)
        {
            mTimesUpAnims = _TimesUpObject.GetComponentsInChildren<Anim3D>();
        }
        
        _2Players._PlayersInfo[1].Init(_OpponentShotFeedbackTemplate);
        for(int i = 1; i < _4Players._PlayersInfo.Length; i++)
        {
            _4Players._PlayersInfo[i].Init(_OpponentShotFeedbackTemplate);
        }

        PowerupManager.OnPowerupActivated += OnBoosterActivated;
    }

    /// <summary>
    /// A combo booster shows the booster label on the local slot and sets the flag that the
    /// multiplier badge reads. Each powerup then refreshes the enabled slots and disables the slot
    /// of the type just used.
    /// </summary>
    private void OnBoosterActivated(PowerupType type)
    {
        if (type == PowerupType.ComboBooster)
        {
            mCurrentPlayersInfo._PlayersInfo[0]._MultiplierComponent._Booster.gameObject.SetActive(true);
            mIsComboBoosterOn = true;
        }

        if (_PowerupPanel._PowerUpSlots != null && _PowerupPanel._PowerUpSlots.Length > 0)
        {
            // update ui for any slots disabled
            for (int i = 0; i < _PowerupPanel._PowerUpSlots.Length; i++)
            {
                if(_PowerupPanel._PowerUpSlots[i].buttonCollider.enabled)
                {
                    _PowerupPanel._PowerUpSlots[i].UpdateUI();
                }

                // disable the activated slot forcefully incase the UpdateUI doesnt update it
                // because the counter may not be refreshed frame perfect
                if (type == _PowerupPanel._PowerUpSlots[i].type)
                {
                    _PowerupPanel._PowerUpSlots[i].DisablePowerUpSlot();
                }
            }
        }
    }

    /// <summary>
    /// The timer updates even while the gear panel is showing, but everything after the early
    /// return waits for that panel to close. In four-player matches that have started, the rank
    /// countdown runs and ranks reorder once it expires and a shot has been taken.
    /// </summary>
    public override void Update()
    {
        base.Update();

        if (mCurrentMatch != null && mCurrentMatch.GetStatus() == CGMatch.Status.Started)
        {
            UpdateMatchTimer();
        }

        if (SelectGearsPanel.pIsShowing)
        {
            return;
        }

        if (mCurrentPlayersInfo.GetType() == typeof(FourPlayersInfo) &&
            mCurrentMatch != null &&
            mCurrentMatch.GetStatus() == CGMatch.Status.Started)
        {
            FourPlayersInfo info = mCurrentPlayersInfo as FourPlayersInfo;
            if (info.pRankUpdateDelay > 0)
            {
                info.pRankUpdateDelay -= Time.deltaTime;
            }

            if(info.pRankUpdateDelay <= 0 && UiPlayerInfo._ShotTaken)
            {
                UpdateRanks(info);
            }
        }

        if (mCountDownDuration > 0)
        {
            mCountDownDuration -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Formats the remaining seconds as mm:ss, so 75.4 seconds shows "01:15". It sets the bar to
    /// remaining time divided by match duration and switches the bar colour at the 0.5 and 0.2
    /// marks.
    /// </summary>
    public void UpdateMatchTimer()
    {
        TimeSpan match_time = TimeSpan.FromSeconds(mCurrentMatch.GetRemainingTime());
        mCurrentPlayersInfo._Timer.text = string.Format("{0:00}:{1:00}", match_time.Minutes, match_time.Seconds);

        mCurrentPlayersInfo._TimerBar.value = (float)(mCurrentMatch.GetRemainingTime()) / mCurrentMatch.GetMatchDuration();

        // If duration is 60 and 11 seconds remain, the value is about 0.18. The bar turns red, the
        // warning sound plays and the low-time animation starts. A latch of 0.19 closes both
        // branches for the rest of the match, and a drop straight from above 0.5 to below 0.2
        // skips the mid colour.
        if (mCurrentPlayersInfo._TimerBar.value <= 0.2 && mTimerColorChangeChecker > 0.2)
        {
            AudioController.PlaySFX("BlitzTimer", true);
            
            mTimerColorChangeChecker = 0.19f;

            mCurrentPlayersInfo._TimerBarAnim.Play("LowTime");            
            mCurrentPlayersInfo._TimerBar.foregroundWidget.color = _TimerBarOnLastSeconds;            
        }
        else if (mCurrentPlayersInfo._TimerBar.value <= 0.5f && mTimerColorChangeChecker > 0.5f)
        {
            mTimerColorChangeChecker = 0.5f;

            mCurrentPlayersInfo._TimerBar.foregroundWidget.color = _TimerBarColorOnMid;
        }

        // Sends the elapsed-time analytics only during a player's first two matches. With a
        // duration of 90 and 74.8 seconds remaining, elapsed time is 15.2 and the 15 second event
        // is sent once.
        int totalMatches = UserData.pInstance.GetPlayersTotalMatches();
        if (totalMatches <= 2 && mCurrentMatch.GetStatus() == CGMatch.Status.Started)
        {
            // match_time.TotalSeconds is the whole remaining time. The half-second windows let
            // each milestone match across the frames that land in it.
            float timerUpdate = mCurrentMatch.GetDuration() - (float)match_time.TotalSeconds;
			if (!sentMinTimer && timerUpdate >= 15.0f && timerUpdate < 15.5f)
			{
				sentMinTimer = true;
				string prefix = string.Format(CGAnalyticEventsData.pInstance._MatchTimerOver, totalMatches.ToString(), "15");
				CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, prefix);
			}
			else
			if (sentMinTimer && timerUpdate >= 30.0f && timerUpdate < 30.5f)
			{
				string prefix = string.Format(CGAnalyticEventsData.pInstance._MatchTimerOver, totalMatches.ToString(), "30");
				CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, prefix);
			}
			else
			if (sentMinTimer && timerUpdate >= 45.0f && timerUpdate < 45.5f)
			{
				string prefix = string.Format(CGAnalyticEventsData.pInstance._MatchTimerOver, totalMatches.ToString(), "45");
				CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, prefix);
			}
			else
			if (sentMinTimer && timerUpdate >= 60f && timerUpdate < 60.5f)
			{
				string prefix = string.Format(CGAnalyticEventsData.pInstance._MatchTimerOver, totalMatches.ToString(), "60");
				CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, prefix);
			}
		}
	}

    /// <summary>
    /// Sorts a copy of the four slots by _CurrentRank and refreshes each rank label. Each widget
    /// then moves into the rank slot at its sorted index, and the local rank display and leading
    /// animation are updated. It ends by restarting the reorder delay.
    /// </summary>
    public void UpdateRanks(FourPlayersInfo inInfo)
    {
        if (inInfo != null)
        {
            List<UiPlayerInfo> infos = inInfo._PlayersInfo.ToList();
            infos.Sort(delegate (UiPlayerInfo x, UiPlayerInfo y)
            {
                if (x._CurrentRank < 0 || y._CurrentRank < 0)
                {
                    return -1;
                }
                return x._CurrentRank.CompareTo(y._CurrentRank);
            });

            if (inInfo._RankSlots != null)
            {
                for (int i = 0; i < infos.Count; i++)
                {
                    // A player who has exited has their score set to 0 before the labels refresh.
                    if (infos[i].GetPlayerAssigned().pStatus == Player.Status.Exited)
                    {
                        infos[i].GetPlayerAssigned().Score = 0;
                    }
                    infos[i]._Rank.text = (infos[i]._CurrentRank + 1).ToString();

                    // Reparents only when the target rank slot has at most one child.
                    if (inInfo._RankSlots[i].transform.childCount <= 1)
                    {
                        // Setting transform.parent keeps the world position. Tweening back to the
                        // old local offset therefore slides the widget from its on-screen spot
                        // into the same offset inside its new slot.
                        Vector3 origPos = infos[i]._ParentWidget.transform.localPosition;
                        infos[i]._ParentWidget.gameObject.transform.parent = inInfo._RankSlots[i].transform;
                        TweenPosition.Begin(infos[i]._ParentWidget.gameObject, inInfo._TweenDuration, origPos);
                    }
                }
            }

            if (inInfo._PlayerInfo._Rank != null)
            {
                // The tween is replayed only when the shown text differs from the new rank.
                bool isPlayingRankChangeAnim = !inInfo._PlayerInfo._Rank.text.Equals((inInfo._PlayerInfo._CurrentRank + 1).ToString());
                if (isPlayingRankChangeAnim)
                {
                    inInfo._PlayerInfo._RankChangeAnim.PlayForward();
                    inInfo._PlayerInfo._RankChangeAnim.ResetToBeginning();
                }

                inInfo._PlayerInfo._Rank.text = (inInfo._PlayerInfo._CurrentRank + 1).ToString();
            }

            bool isPlayerLeading = inInfo._PlayerInfo._CurrentRank == 0;
            if (!isPlayerLeading)
            {
                if (inInfo._PlayerInfo._LeadingAnim != null)
                {
                    inInfo._PlayerInfo._LeadingAnim.Stop();
                    inInfo._PlayerInfo._LeadingAnim.Play("Reset");
                }
            }
            else if(inInfo._PlayerInfo._LeadingAnim != null)
            {
                inInfo._PlayerInfo._LeadingAnim.PlayDefaultAnim();
            }

            inInfo.pRankUpdateDelay = inInfo._RankUpdateDelay;
        }
    }

    /// <summary>
    /// The first call loads the panel asynchronously and passes the match as user data for
    /// OnHudLoaded. Later calls reuse the live instance: they reset the opponent's picture to the
    /// default texture, set the match, show the HUD and update the reward header.
    /// </summary>
    public static void ShowHud(KOTournamentStageMatch currentMatch)
    {
        if (GuiSingleton<UiHudOneVsOne>.Instance == null)
        {
            ResourceManager.Load("onevsoneui.unity3d/Panel - 1vs1Hud", OnHudLoaded, ResourceManager.ResourceType.Object, currentMatch);
        }
        else
        {
            GuiSingleton<UiHudOneVsOne>.Instance._2Players._PlayersInfo[1]._ProfilePic.SetTexture(GuiSingleton<UiHudOneVsOne>.Instance._DefaultTexture);
            GuiSingleton<UiHudOneVsOne>.Instance.mCurrentMatch = currentMatch;
            GuiSingleton<UiHudOneVsOne>.Instance.Show(true);
            GuiSingleton<UiHudOneVsOne>.Instance.SetRewardAmount();
        }
    }

    public static void HideHud()
    {
        if (GuiSingleton<UiHudOneVsOne>.Instance != null)
        {
            GuiSingleton<UiHudOneVsOne>.Instance.Hide(true);
        }
    }

    /// <summary>
    /// On success it instantiates the panel under the GUI root and reaches it through the singleton
    /// to set the match. The match must be set before Show, because Show builds the slots from it.
    /// </summary>
    static void OnHudLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            UiHudOneVsOne gui = Utilities.Instantiate<UiHudOneVsOne>(inObject, "Panel - 1vs1Hud", Singleton<GuiManager>.Instance._Root.transform);
            gui.gameObject.SetActive(true);
            GuiSingleton<UiHudOneVsOne>.Instance.mCurrentMatch = inUserData as KOTournamentStageMatch;

            GuiSingleton<UiHudOneVsOne>.Instance.Show(true);
            GuiSingleton<UiHudOneVsOne>.Instance.SetRewardAmount();
        }
        else if (inEvent == ResourceEvent.ERROR)
        {
            // some error occured.
            CGDebug.LogError("Failed to load : " + inURL);
        }
    }

    /// <summary>
    /// Resets per-match flags, hides every section, then, when a match is set, rebuilds the HUD
    /// from it. One or two players select the two-player layout and more select the four-player
    /// one. mCurrentPlayersInfo must be chosen before any SetPlayerInfo call, because
    /// ResetPlayerInfo reads it.
    /// </summary>
    public override void Show(bool animate = true)
    {
        base.Show(animate);

        mIsComboBoosterOn = false;

        // Only an animated show resets the analytics latch and shows the powerup panel.
        if (animate)
        {
            sentMinTimer = false;

            ShowPowerupPanel();
        }

        // Subscribes to the pause group's quit event. OnHidden unsubscribes it, so each show and
        // hide pair keeps one handler.
        PauseGroup.OnQuit += OnQuitMatch;
        GuiSingleton<PauseGroup>.Instance.Show(true);

        if (mCurrentPlayersInfo != null)
        {
            mCurrentPlayersInfo._ParentGO.SetActive(false);
        }

        _HudBase.SetActive(false);
        mIsQuitPopIsOn = false;

        if (_TimesUpObject != null)
        {
            _TimesUpObject.SetActive(false);
        }
        _ExtraTime.gameObject.SetActive(false);
        _MatchTied.SetActive(false);

        if(mCurrentMatch != null)
        {
            mCountDownDuration = mCurrentMatch.pCurrentMatchCountDownDuration;

            List<KOTournamentPlayer> players = mCurrentMatch.GetPlayersInMatch<KOTournamentPlayer>();

            if (players.Count == 2 || players.Count == 1)
            {
                mCurrentPlayersInfo = _2Players;
                _4Players._ParentGO.SetActive(false);
            }
            else
            {
                mCurrentPlayersInfo = _4Players;
                _2Players._ParentGO.SetActive(false);
            }

            mCurrentPlayersInfo._TimerBar.foregroundWidget.color = _TimerBarColorOnBegin;
            mCurrentPlayersInfo._TimerBarAnim.PlayDefaultAnim();
            mTimerColorChangeChecker = 1;
            
            mCurrentPlayersInfo._ParentGO.SetActive(true);

            _HudBase.SetActive(true);

            if (mCurrentPlayersInfo.GetType() == typeof(FourPlayersInfo))
            {
                FourPlayersInfo info = mCurrentPlayersInfo as FourPlayersInfo;
                // In four-player mode the separate local rank display is bound to the local player
                // as well as to slot 0.
                info._PlayerInfo.SetPlayerInfo(players.Find(p =>
                {
                    return p.IsLocal;
                }));
            }

            // Opponents fill slots from 1 upward while the local player always takes 0. Players
            // listed as [A, local, B] map A to slot 1, local to slot 0 and B to slot 2.
            int playerIndexCounter = 1;
            for (int i = 0; i < players.Count; i++)
            {
                if (players[i].IsLocal)
                {
                    mCurrentPlayersInfo._PlayersInfo[0].SetPlayerInfo(players[i]);
                    // The HUD-level goal and miss feedback follows only the local player. Hide
                    // removes this handler.
                    players[i].OnShotCompleted += OnPlayerShotCompleted;
                }
                else
                {
                    List<KOTournamentPlayer> tiedPlayers = mCurrentMatch.GetTiedPlayersInMatch<KOTournamentPlayer>();

                    KOTournamentPlayer opponent = players[i];
                    // During extra time, an opponent who is not among the tied players is shown as
                    // defaulted.
                    mCurrentPlayersInfo._PlayersInfo[playerIndexCounter].SetPlayerInfo(opponent,
                        mCurrentMatch.IsPlayingUnderExtraTime() && !tiedPlayers.Contains(opponent));
                    playerIndexCounter++;
                }

                mCurrentPlayersInfo._PlayersInfo[i]._ParentWidget.alpha = 1;
                if (mCurrentPlayersInfo._PlayersInfo[i]._Score != null)
                {
                    Color score_color = mCurrentPlayersInfo._PlayersInfo[i]._Score.color;
                    score_color.a = 1;
                    mCurrentPlayersInfo._PlayersInfo[i]._Score.color = score_color;
                }
            }

            // A one-player match is a challenge. Slot 1 is filled from mChallengerInfo at half
            // opacity and shows either "yet to play" or the score to beat.
            if (players.Count == 1)
            {
                mCurrentPlayersInfo._PlayersInfo[1]._Name.text = mChallengerInfo._Name;
                // When the challenger is the host user, the host's country and icon are used
                // instead of the challenger's own.
                if (mChallengerInfo._UUID != HostSystem.GetHostUserID())
                {
                    mCurrentPlayersInfo._PlayersInfo[1]._Country.mainTexture = UserData.GetCountryFlag(mChallengerInfo._Country);
                }
                else
                {
                    mCurrentPlayersInfo._PlayersInfo[1]._Country.mainTexture = UserData.GetCountryFlag(HostSystem.GetHostCountry());
                }

                mCurrentPlayersInfo._PlayersInfo[1]._LeadingAnim.Stop();
                mCurrentPlayersInfo._PlayersInfo[1]._LeadingAnim.Play("Reset");

                Color score_color = mCurrentPlayersInfo._PlayersInfo[1]._Score.color;
                if (mChallengerInfo._ChallengeState == CGChallengeData.ChallengeState.Opponent_00_00)
                {
                    mCurrentPlayersInfo._PlayersInfo[1]._Score.text = Localization.Get("yet_to_play");
                    score_color.a = 0.5f;

                    mCurrentPlayersInfo._PlayersInfo[1]._Score.color = score_color;
                }
                else
                {
                    score_color.a = 1;
                    mCurrentPlayersInfo._PlayersInfo[1]._Score.color = score_color;
                    mCurrentPlayersInfo._PlayersInfo[1]._Score.text = mChallengerInfo._ScoreToBeat.ToString();
                }

                mCurrentPlayersInfo._PlayersInfo[1]._ParentWidget.alpha = 0.5f;

                if (mChallengerInfo._UUID == HostSystem.GetHostUserID())
                {
                    mCurrentPlayersInfo._PlayersInfo[1]._ProfilePic.SetTexture(HostSystem.GetHostIcon(mChallengerInfo._Name));
                }
                else
                {
                    mCurrentPlayersInfo._PlayersInfo[1]._ProfilePic.UserID = mChallengerInfo._UUID;
                }

                // When the slot has an info label, the score always shows the score to beat at
                // half alpha, with the label explaining the challenge state.
                if (mCurrentPlayersInfo._PlayersInfo[1]._ChallengeInfoText != null)
                {
                    mCurrentPlayersInfo._PlayersInfo[1]._Score.text = mChallengerInfo._ScoreToBeat.ToString();
                    score_color.a = 0.5f;
                    mCurrentPlayersInfo._PlayersInfo[1]._Score.color = score_color;

                    UIWidget uiWidget = mCurrentPlayersInfo._PlayersInfo[1]._LeadingAnim.GetComponent<UIWidget>();
                    if (uiWidget != null)
                    {
                        score_color = uiWidget.color;
                        score_color.a = 1;
                        uiWidget.color = score_color;
                    }
                    mCurrentPlayersInfo._PlayersInfo[1]._ChallengeInfoText.gameObject.SetActive(true);
                    mCurrentPlayersInfo._PlayersInfo[1]._ChallengeInfoText.text = mChallengerInfo._ChallengeState == CGChallengeData.ChallengeState.Opponent_00_00 ? Localization.Get("yet_to_play") : Localization.Get("beat_score");
                }
            }

            // Draws the timer at once instead of waiting for the next Update.
            UpdateMatchTimer();

            // Labels the booster badge "+N%" from the combo booster rule set and keeps it hidden
            // until a combo booster is activated.
            mCurrentPlayersInfo._PlayersInfo[0]._MultiplierComponent._Booster._Sprite.gameObject.SetActive(false);
            mCurrentPlayersInfo._PlayersInfo[0]._MultiplierComponent._Booster.SetText(
               "+" +
               BoosterManager.GetRuleSetFor(PowerupType.ComboBooster)._PercentageIncreaseInStat.ToString()
               + "%", true);
            mCurrentPlayersInfo._PlayersInfo[0]._MultiplierComponent._Booster.gameObject.SetActive(false);
        }
    }

    public override void Hide(bool animate = true)
    {
        base.Hide(animate);
        if (mCurrentPlayersInfo != null && mCurrentPlayersInfo._PlayersInfo[0] != null &&
            mCurrentPlayersInfo._PlayersInfo[0].GetPlayerAssigned())
        {
            mCurrentPlayersInfo._PlayersInfo[0].GetPlayerAssigned().OnShotCompleted -= OnPlayerShotCompleted;
        }
    }

    /// <summary>
    /// In the final only the reward amount is shown. Otherwise the round label is shown, with text
    /// set for the semi-final and quarter-final; other stages keep the existing text.
    /// </summary>
    void SetRewardAmount()
    {
        bool isFinals = mCurrentMatch.pStage == TournamentStages.Final;
        _TournamentRound.transform.parent.gameObject.SetActive(!isFinals);
        _Reward.transform.parent.gameObject.SetActive(isFinals);

        if (isFinals)
        {
            _Reward.text = Utilities.GetNumInUSFormat(mCurrentMatch.GetRewardAmount());
        }
        else 
        {
            if (mCurrentMatch.pStage == TournamentStages.SemiFinal)
            {
                _TournamentRound.text = Localization.Get("hud_semi_final").ToUpper();
            }
            else if (mCurrentMatch.pStage == TournamentStages.QuarterFinal)
            {
                _TournamentRound.text = Localization.Get("hud_quarter_final").ToUpper();
            }
        }
    }

    void OnQuitMatch()
    {
        if (OnExitGameButtonCallback != null)
            OnExitGameButtonCallback();
        mIsQuitPopIsOn = true;
    }

    /// <summary>
    /// Removes the quit handler, hides the pause group, stops the timer sound and all coroutines,
    /// and hides both combo tooltips.
    /// </summary>
    protected override void OnHidden()
    {
        PauseGroup.OnQuit -= OnQuitMatch;
        GuiSingleton<PauseGroup>.Instance.Hide(true);
        _PlayerShotFeedback.DeInit();
        AudioController.Stop("BlitzTimer");
        StopAllCoroutines();

        _2PlayersComboToolTip.gameObject.SetActive(false);
        _4PlayersComboToolTip.gameObject.SetActive(false);
    }

    /// <summary>
    /// Blocks the back button, swaps the tied and extra-time banners for the times-up object, and
    /// plays every times-up animation. With three animations the count reaches 3 and OnTimesUpShown
    /// fires when the third one finishes.
    /// </summary>
    public void ShowTimesUp()
    {
        if (GuiSingleton<PauseGroup>.Instance._BackButton != null)
        {
            GuiSingleton<PauseGroup>.Instance._BackButton.isEnabled = false;           
        }
        if (_MatchTied != null)
        {
            _MatchTied.gameObject.SetActive(false);
        }
         if (_ExtraTime != null)
        {
            _ExtraTime.gameObject.SetActive(false);
        } 
        if (_TimesUpObject != null)
        {
            _TimesUpObject.gameObject.SetActive(true);
        }
        
        AudioController.PlaySFX("Times_Up", false);
        mAnimPlayedCount = 0;

        // Closes an open quit popup, since the match is over.
        if (mIsQuitPopIsOn)
        {
            mIsQuitPopIsOn = false;
            Singleton<GuiManager>.Instance.popupPanel.Hide(true);
        }

        if(mTimesUpAnims != null)
        {
            foreach (Anim3D anim in mTimesUpAnims)
            {
                mAnimPlayedCount++;
                // Each listener removes itself when its animation finishes, so showing times-up
                // again does not stack handlers on the same animations.
                Action<Anim3D, string> onDone = null;
                onDone = (Anim3D inAnimComp, string inAnimName) =>
                {
                    anim._OnAnimationDone.RemoveListener(onDone);
                    mAnimPlayedCount--;
                    if (mAnimPlayedCount == 0 && OnTimesUpShown != null)
                    {
                        OnTimesUpShown();
                    }
                };
                anim._OnAnimationDone.AddListener(onDone);
                anim.PlayDefaultAnim();
            }
        }

        AudioController.Stop("BlitzTimer");
    }

    /// <summary>
    /// Hides the HUD layout and the times-up banner and keeps the back button disabled while
    /// results are shown.
    /// </summary>
    public void OnShowingMatchResults()
    {
        if (mCurrentPlayersInfo != null)
        {
            mCurrentPlayersInfo._ParentGO.SetActive(false);
        }
        _HudBase.SetActive(false);

        if (_TimesUpObject != null)
        {
            _TimesUpObject.gameObject.SetActive(false);
        }

        if (GuiSingleton<PauseGroup>.Instance._BackButton != null)
        {
            GuiSingleton<PauseGroup>.Instance._BackButton.isEnabled = false;
        }
    }

    /// <summary>
    /// Unity's overloaded equality makes this true after the HUD is destroyed. This handler can
    /// stay attached to a player event after that, so it returns early. A scoring shot shows goal
    /// feedback and a zero score shows a miss.
    /// </summary>
    private void OnPlayerShotCompleted(KOTournamentPlayer player, int score)
    {
        if (this == null)
        {
            return;
        }

        if (score > 0)
        {
            _PlayerShotFeedback.HandleOnGoal(player.GetCurrentMultiplier(), score);
        }
        else
        {
            _PlayerShotFeedback.HandleOnMiss();
        }
    }

    /// <summary>
    /// Returns the tooltip to the panel first. Players who have not finished the bot tutorial and
    /// bot matches get no powerup panel. Otherwise the tooltip is shown after the booster panel
    /// repositions.
    /// </summary>
    void ShowPowerupPanel()
    {
        _BoosterToolTip.gameObject.SetActive(false);
        _BoosterToolTip.transform.parent = _PowerupPanel.transform;

        if (!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot") || !SHBasicsTutorialFlowManager.FinishedBotMatches())
        {
            _PowerupPanel.Hide(true);
            return;
        }

        _PowerupPanel.Show(true);
        _PowerupPanel.UpdateAllPowerUpSlots();
        _PowerupPanel._BoosterPanel.DelayedReposition(ShowBoosterToolTip);
    }

    public void HidePowerupPanel()
    {
        _BoosterToolTip.gameObject.SetActive(false);
        _BoosterToolTip.transform.parent = _PowerupPanel.transform;
        _PowerupPanel.Hide(true);
    }

    /// <summary>
    /// Picks the first active slot whose type has no PlayerPrefs record yet, records it and points
    /// the tooltip at that slot. This way each powerup type's tooltip appears once, and one at most
    /// per call.
    /// </summary>
    void ShowBoosterToolTip()
    {
        if (_PowerupPanel._PowerUpSlots != null && _PowerupPanel._PowerUpSlots.Length > 0)
        {
            string tooltip_name = "BoosterToolTipShown_";
            for (int i = 0; i < _PowerupPanel._PowerUpSlots.Length; i++)
            {
                if (_PowerupPanel._PowerUpSlots[i].transform.parent.gameObject.activeInHierarchy &&
                    !PlayerPrefs.HasKey(tooltip_name + _PowerupPanel._PowerUpSlots[i].type.ToString()))
                {
                    PlayerPrefs.SetInt(tooltip_name + _PowerupPanel._PowerUpSlots[i].type.ToString(), i);
                    PlayerPrefs.Save();
                        
                    Vector3 pos = _BoosterToolTipLocalPos;
                    if(i == 0)
                    {
                        pos.x += 7; //starting has an override local position
                    }

                    string description = string.Empty;
                    switch (_PowerupPanel._PowerUpSlots[i].type)
                    {
                        case PowerupType.FireBall:
                            description = Localization.Get("fire_booster_decrip");
                            break;

                        case PowerupType.FreezeBall:
                            description = Localization.Get("freeze_booster_decrip");
                            break;

                        case PowerupType.MultiBall:
                            description = Localization.Get("multi_booster_descrip");
                            break;

                        case PowerupType.ComboBooster:
                            description = Localization.Get("combo_booster_descrip");
                            break;
                    }

                    // Hides the tooltip on the next powerup click. That handler removes itself.
                    PowerUpPanel.OnPowerUpClicked += OnPowerUpClicked;
                        
                    _BoosterToolTip.transform.parent = _PowerupPanel._PowerUpSlots[i].transform;
                    _BoosterToolTip.transform.localPosition = pos;
                    _BoosterToolTip._Label.text = description;                        
                    _BoosterToolTip.gameObject.SetActive(true);                        
                    break;
                }
            }
        }
    }

    void OnPowerUpClicked(PowerupType arg1, int arg2)
    {
        if (_BoosterToolTip != null)
        {
            _BoosterToolTip.gameObject.SetActive(false);
        }

        PowerUpPanel.OnPowerUpClicked -= OnPowerUpClicked;
    }

    /// <summary>
    /// Shows the combo tooltip when none was recorded or when more than one match has passed since
    /// the last one. Last shown at match 5, it is skipped at 6 and shown at 7. The total is capped
    /// by _MaxMatchesToShowToolTip. The text key counts up with each tooltip shown.
    /// </summary>
    IEnumerator ShowDecayingToolTip()
    {
        int total_matches = UserData.pInstance.GetPlayersTotalMatches();
        bool can_show = false;
                
        if (PlayerPrefs.HasKey("ComboToolTipShownForMatch"))
        {
            int matches_played_since_last_tooltip_shown = (total_matches - PlayerPrefs.GetInt("ComboToolTipShownForMatch"));
            can_show = matches_played_since_last_tooltip_shown > 1;
        }
        else
        {
            can_show = true;
        }

        int total_popups = PlayerPrefs.GetInt("TotalComboToolTipsShown", 0);

        if (can_show && total_popups < _MaxMatchesToShowToolTip)
        {
            bool isFourPlayersMode = (mCurrentPlayersInfo == _4Players);
            CGWidget chosen_widget = isFourPlayersMode? GuiSingleton<UiHudOneVsOne>.Instance._4PlayersComboToolTip : GuiSingleton<UiHudOneVsOne>.Instance._2PlayersComboToolTip;
            string key = "match" + total_popups + "_combo_tooltip";
            string description = string.Format(Localization.Get(key), BoosterManager.GetRuleSetFor(PowerupType.ComboBooster)._PercentageIncreaseInStat.ToString());
            chosen_widget._Label.text = description;

            PlayerPrefs.SetInt("ComboToolTipShownForMatch", total_matches);
            PlayerPrefs.SetInt("TotalComboToolTipsShown", ++total_popups);
            PlayerPrefs.Save();

            _2PlayersComboToolTip.gameObject.SetActive(!isFourPlayersMode);
            _4PlayersComboToolTip.gameObject.SetActive(isFourPlayersMode);

            yield return new WaitForSeconds(_ComboToolTipHideDelay);
            
            UIWidget ui_widget = chosen_widget.GetComponent<UIWidget>();

            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            // Fades at 1.5 alpha per second, about 0.67 seconds from full to none. The widget is
            // then restored to full alpha but hidden, ready for the next time.
            while (ui_widget.alpha > 0)
            {
                ui_widget.alpha -= 1.5f*Time.deltaTime;
                yield return null;
            }

            if (ui_widget.alpha <= 0)
            {
                ui_widget.alpha = 1;
                ui_widget.gameObject.SetActive(false);
            }
        }
        else
        {
            _2PlayersComboToolTip.gameObject.SetActive(false);
            _4PlayersComboToolTip.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Unsubscribes the static powerup event and unloads the panel bundle. It clears the singleton
    /// only when this object is the registered instance.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        PowerupManager.OnPowerupActivated -= OnBoosterActivated;

        // unload scene.
        ResourceManager.Unload("onevsoneui.unity3d/Panel - 1vs1Hud");
        if (GuiSingleton<UiHudOneVsOne>.Instance == this)
        {
            GuiSingleton<UiHudOneVsOne>.Instance.Clear();
        }
    }

    /// <summary>
    /// Sizes the thumb of the active layout to the bar's foreground width times the target over
    /// 100, times the combo booster percentage. A target of 0.5, 20 percent and width 200 give 0.1,
    /// so the thumb tweens to 20 pixels over one second.
    /// </summary>
    public void UpdateThumbSize(CGProgressTweener progressBar)
    {
        UIWidget thumb = null;
        if (_2Players._ParentGO.activeInHierarchy)
        {
            thumb = _2Players._ProgressBarThumb;
        }
        else
        {
            thumb = _4Players._ProgressBarThumb;
        }

        float multiplier = (progressBar._To / 100) * BoosterManager.pBoosterDetails.GetPercentageIncreaseInStatFor(PowerupType.ComboBooster);
        TweenWidth.Begin(thumb, 1f, (int)(progressBar.pProgressBar.foregroundWidget.width * multiplier));
    }

    /// <summary>
    /// Shrinks the active layout's thumb to zero width over a tenth of a second, while the on-fire
    /// bar restarts from empty.
    /// </summary>
    public void ResetThumb()
    {
        UIWidget thumb = null;
        if (_2Players._ParentGO.activeInHierarchy)
        {
            thumb = _2Players._ProgressBarThumb;
        }
        else
        {
            thumb = _4Players._ProgressBarThumb;
        }

        TweenWidth.Begin(thumb, 0.1f, 0);
    }
}
