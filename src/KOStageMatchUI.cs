/*
 * Drives one cell of a knockout-tournament tree, showing a single stage match from matchmaking to
 * result. Awake readies both player slots and disables the component; OnStageMatchAdded attaches
 * the match, subscribes to its events and enables Update, which then shows the countdown while the
 * match runs. Players fill slot 1 and then slot 2 in arrival order. When the match ends, the cell
 * marks the winner, spawns medal widgets and colours the status text. The arrow, index, colours
 * and prefabs shared across cells come from the tree singleton, and Reset clears this cell's
 * per-match visuals.
 */
using SelneRa;
using SelneRa.Gameplay;
using SelneRa.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KOStageMatchUI : MonoBehaviour
{
    #region Public
    /// <summary>
    /// One player slot of the cell. Init must run before OnPlayerJoining because it caches the
    /// label and profile picture that OnPlayerJoining writes to.
    /// </summary>
    [Serializable]
    public class UIPlayer
    {
        #region Public
        public CGWidget _ParentWidget;
        public GameObject _WinAnimGroup;
        /// <summary>
        /// Set by OnMatchEnd and read by ShowMedalInfo and InitMedalInfo, so both slots must get
        /// OnMatchEnd before medals are shown.
        /// </summary>
        [HideInInspector] public bool _isWinner = false;
        /// <summary>
        /// When null, the avatar is shown at once; otherwise the "Found" animation plays and the
        /// avatar is set only when its completion callback fires.
        /// </summary>
        [HideInInspector] public KOTreePlayerSearchAnim _SearchAnim;
        #endregion

        #region Private
        private UILabel mName = null;
        private UIProfilePicture2D mProfilePic = null;
        private KOTournamentPlayer mPlayer;
        #endregion

        #region Properties
        public KOTournamentPlayer pPlayer
        {
            get { return mPlayer; }
            set { mPlayer = value; }
        }
        #endregion

        #region Public Api
        public void Init()
        {
            mName = _ParentWidget._Label;
            mProfilePic = _ParentWidget._Texture.GetComponent<UIProfilePicture2D>();
            mName.text = Localization.Get("waiting");
        }

        public void OnPlayerJoining(KOTournamentPlayer player)
        {
            mName.text = player.IsLocal ? Localization.Get("you") : player.Name;
            if (_SearchAnim == null)
            {
                mProfilePic.SetTexture(player.pAvatarPicture);
            }
            else
            {
                // The callback reads mPlayer, not this method's argument, so pPlayer must be
                // assigned before this call, as OnAddingPlayerToMatch does.
                _SearchAnim.OnFoundAnimComplete = OnFoundAnimComplete;
                _SearchAnim._PlayerFinalTexture.mainTexture = player.pAvatarPicture;
                _SearchAnim._Anim.Play("Found");
            }
        }

        private void OnFoundAnimComplete()
        {
            mProfilePic.SetTexture(mPlayer.pAvatarPicture);
            var anim = mProfilePic.GetComponent<Anim3D>();
            if (anim != null)
                anim.PlayDefaultAnim();
            SelneRa.AudioController.PlaySFX("Tournament_Match_Found", false, "SFX", 1, 1, 0);
            // Once Unity completes the destroy, _SearchAnim compares equal to null, so a later
            // join on this slot takes the direct texture path.
            GameObject.Destroy(_SearchAnim.gameObject);
        }

        public void OnMatchEnd(KOTournamentPlayer winner)
        {
            // Reference comparison, so a null winner marks both slots as losers.
            if (mPlayer == winner)
            {
                _isWinner = true;
                if (_ParentWidget != null && _ParentWidget._Sprite != null)
                    _ParentWidget._Sprite.GetComponent<Anim3D>().PlayDefaultAnim();
                _WinAnimGroup.SetActive(true);
                // UIPlayer is a plain serializable class, not a MonoBehaviour, so it runs its
                // coroutine through UtBehaviour instead of StartCoroutine.
                UtBehaviour.RunCoroutine(WaitAndPlayWinnerAnim());
            }
            else
            {
                _isWinner = false;
            }
        }

        IEnumerator WaitAndPlayWinnerAnim()
        {
            // activeInHierarchy is true only when every ancestor is also active, so this waits
            // until the group is really visible before animating.
            yield return new WaitUntil(()=>_WinAnimGroup.activeInHierarchy);
            _WinAnimGroup.GetComponent<Anim3D>().PlayDefaultAnim();
        }
        #endregion
    }
    #endregion

    #region Public
    public TournamentStages Stage;
    public int _Group;
    public UIPlayer _Player1 = null;
    public UIPlayer _Player2 = null;
    public UILabel _Status = null;
    public Anim3D _Player2ReadyAnim;
    /// <summary>
    /// Turned on and off by OnMatchStatusChanged; Update rewrites the status label every frame
    /// while it is true.
    /// </summary>
    public bool _ShowMatchTimer = false;
    #endregion

    #region Private
    private KOTournamentStageMatch mMatch = null;
    private UISprite mPlayerBG = null;
    private List<CGWidget> mMedalWidgets = new List<CGWidget>();
    /// <summary>
    /// Latches to true the first time the tree centres on this cell's stage and stays true until
    /// Reset.
    /// </summary>
    private bool mIsTreeCenteredOnThisMatch = false;
    #endregion

    #region Unity API
    void Awake()
    {
       _Player1.Init();
       _Player2.Init();
       _Status.text = Localization.Get("waiting_for_players");
       // Keeps Update from reading mMatch before a match is attached; OnStageMatchAdded enables it
       // again.
       this.enabled = false;
    }

	void Update()
	{
        if (_ShowMatchTimer)
        {
            // Uses only the Minutes and Seconds parts: 125.7 s gives "02:05", and 3725 s (1 h 2 m
            // 5 s) also gives "02:05".
            TimeSpan span = TimeSpan.FromSeconds((double)mMatch.GetRemainingTime());
            _Status.text = string.Format("{0:00}:{1:00}", span.Minutes, span.Seconds);
        }
	}
    #endregion

    #region Public Api
    // Callbacks
    public void OnStageMatchAdded(KOTournamentStageMatch match)
    {
        // A null match is ignored and the cell stays disabled. Each call adds the handlers again,
        // so calling it twice subscribes twice.
        if (match != null)
        {
            mMatch = match;
            this.enabled = true;
            mMatch.OnMatchStatusChanged += OnMatchStatusChanged;
            mMatch.OnAddingPlayerToMatch += OnAddingPlayerToMatch;
            GuiSingleton<UIKOTournamentTree>.Instance.OnCenterItemUpdated += HandleCenterItemUpdated;
        }
    }

    void OnAddingPlayerToMatch(Player player)
    {
        // On a semi-final arrival with the tree index at 1, the index goes up once per
        // quarter-final cell in the list; four quarter-final cells move it from 1 to 5, ready for
        // ShowArrow.
        if (mMatch.pStage == TournamentStages.SemiFinal && GuiSingleton<UIKOTournamentTree>.Instance._Index == 1)
        {
            foreach (KOStageMatchUI stageMatch in GuiSingleton<UIKOTournamentTree>.Instance._KOTournamentStageInfo)
            {
                if (stageMatch.Stage == TournamentStages.QuarterFinal)
                {
                    GuiSingleton<UIKOTournamentTree>.Instance._Index++;
                }
            }
        }

        // A player that is not a KOTournamentPlayer becomes null here.
        KOTournamentPlayer op = player as KOTournamentPlayer;
        if (mMatch.pStage == TournamentStages.Final)
        {
            GuiSingleton<UIKOTournamentTree>.Instance._PreMatchKitty.gameObject.SetActive(true);
        }

        // The first arrival fills slot 1 and the second fills slot 2; later arrivals only reach
        // HighlightPlayer.
        if (_Player1.pPlayer == null)
        {
            // The shared matchmaking arrow moves to this cell only while the opponent-search loop
            // sound is playing.
            if (AudioController.IsPlayingSound("Versus_Searching_For_Opponent_Loop"))
            {
                InitMatchMakeingArrow();
            }
            _Player1.pPlayer = op;
            // Slot 1 waits when the name is empty or the avatar is missing, while slot 2 checks
            // only the avatar. UpdatePlayerData waits for both the customised avatar data and the
            // picture.
            if (string.IsNullOrEmpty(op.Name) || (op.pAvatarPicture == null))
            {
                StartCoroutine(UpdatePlayerData(op, _Player1));
            }
            else
            {
                _Player1.OnPlayerJoining(op);
            }
        }
        else if (_Player2.pPlayer == null)
        {
            _Player2.pPlayer = op;
            
            if ((op.pAvatarPicture == null))
            {
                StartCoroutine(UpdatePlayerData(op, _Player2));
            }
            else
            {
                _Player2.OnPlayerJoining(op);
            }
            _Status.text = Localization.Get("matchFound");
            // The ready animation plays now only without a search animation, and only if the
            // status is visible or the tree has already centred here; otherwise
            // HandleCenterItemUpdated can play it later.
            if (_Player2._SearchAnim == null && _Player2ReadyAnim != null)
            {
                if (_Status.isVisible || this.mIsTreeCenteredOnThisMatch)
                {
                    _Player2ReadyAnim.PlayDefaultAnim();
                }
            }
        }
        // Runs on every arrival, so the local player's background appears as soon as that player
        // fills a slot.
        HighlightPlayer();
    }

    /// <summary>
    /// Each call hides the shared arrow. While the search sound plays and the tree index is in
    /// range, it reattaches the arrow to the indexed cell if that cell's stage matches this match,
    /// then advances the index. For example, index 2 in a list of 7 checks cell 2 and moves to 3.
    /// </summary>
    public void ShowArrow()
    {
        if (AudioController.IsPlayingSound("Versus_Searching_For_Opponent_Loop"))
        {
            GuiSingleton<UIKOTournamentTree>.Instance._MacthMakeingArrow.SetActive(false);
            if (GuiSingleton<UIKOTournamentTree>.Instance._Index < GuiSingleton<UIKOTournamentTree>.Instance._KOTournamentStageInfo.Count)
            {
                if (mMatch.pStage == GuiSingleton<UIKOTournamentTree>.Instance._KOTournamentStageInfo[GuiSingleton<UIKOTournamentTree>.Instance._Index].Stage)
                {
                    GuiSingleton<UIKOTournamentTree>.Instance._KOTournamentStageInfo[GuiSingleton<UIKOTournamentTree>.Instance._Index].InitMatchMakeingArrow();
                }

                GuiSingleton<UIKOTournamentTree>.Instance._Index++;
            }
        }
        else
        {
            GuiSingleton<UIKOTournamentTree>.Instance._MacthMakeingArrow.SetActive(false);
        }

    }

    void InitMatchMakeingArrow()
    {
        var arrow = GuiSingleton<UIKOTournamentTree>.Instance._MacthMakeingArrow;
        // Reparenting and resetting local position and scale places the arrow at this cell's
        // origin at unit scale, whatever its previous parent was.
        arrow.transform.SetParent(transform);
        arrow.transform.localPosition = Vector3.zero;
        arrow.transform.localScale = Vector3.one;
        arrow.SetActive(true);
    }

    private void HandleCenterItemUpdated(TournamentStages stageCentered)
    {
        if (!mIsTreeCenteredOnThisMatch)
        {
            mIsTreeCenteredOnThisMatch = (stageCentered == this.Stage);
        }
        // Relies on the Status enum order: every status from Idle through Countdown counts as not
        // yet started. While that holds and slot 2 is filled, each centre update replays the ready
        // animation.
        if ((mMatch.GetStatus() >= CGMatch.Status.Idle 
            && mMatch.GetStatus() <= CGMatch.Status.Countdown) 
            && (this.Stage == mMatch.pStage) 
            && (_Player2.pPlayer != null) 
            && _Status.isVisible)
        {
            _Player2ReadyAnim.PlayDefaultAnim();
        }
    }

    void OnMatchStatusChanged(CGMatch match)
    {
        // Statuses other than Started and Ended leave the timer flag unchanged.
        if (mMatch.GetStatus() == CGMatch.Status.Started)
        {
            _ShowMatchTimer = true;
        }
        else if (mMatch.GetStatus() == CGMatch.Status.Ended)
        {
            _ShowMatchTimer = false;
            OnTournamentUiMatchEnd();
        }
    }

    void OnTournamentUiMatchEnd()
    {
        // Both slots get OnMatchEnd before ShowMedalInfo, because the medal choice reads
        // _isWinner.
        KOTournamentPlayer winner = mMatch.GetWinner() as KOTournamentPlayer;
        _Player1.OnMatchEnd(winner);
        _Player2.OnMatchEnd(winner);
        ShowMedalInfo();
        _Status.text = ((winner.IsLocal ? Localization.Get("you") : winner.Name) + " " + Localization.Get("won"));
        _Status.color = GuiSingleton<UIKOTournamentTree>.Instance._WinTextColor;
    }

    void ShowMedalInfo()
    {
        // Outside the final only the loser gets a medal widget: the left template on slot 1 if
        // slot 2 won, otherwise the right template on slot 2, which also happens when neither slot
        // is marked as winner. In the final both slots get one.
        if (mMatch.pStage != TournamentStages.Final)
        {
            if (_Player2._isWinner)
            {
                InitMedalInfo(GuiSingleton<UIKOTournamentTree>.Instance._MedalInfoL, _Player1);
            }
            else
            {
                InitMedalInfo(GuiSingleton<UIKOTournamentTree>.Instance._MedalInfoR, _Player2);
            }
        }
        else
        {
            InitMedalInfo(GuiSingleton<UIKOTournamentTree>.Instance._MedalInfoL, _Player1);
            InitMedalInfo(GuiSingleton<UIKOTournamentTree>.Instance._MedalInfoR, _Player2);
        }
    }

    void InitMedalInfo(CGWidget widget, UIPlayer player)
    {
        // The clone is parented under the slot's widget and kept in mMedalWidgets so Reset can
        // destroy it.
        CGWidget medal = Utilities.Instantiate<CGWidget>(widget.gameObject, player.pPlayer.Name + "MedalInfo", player._ParentWidget.transform);
        int currMedals = RealTimeTournamentManager._Tournament.pLoseMedals;
        int wonMedals = RealTimeTournamentManager._Tournament.pWinMedals;
        string medalCount = string.Empty;
        // The winner shows pWinMedals in the win colour; the loser shows pLoseMedals with a minus
        // sign, so 15 becomes "-15".
        if (player._isWinner)
        {
            medal._Sprite.color = GuiSingleton<UIKOTournamentTree>.Instance._MedalWinColor;
            medalCount = wonMedals.ToString();
        }
        else
        {
            medalCount = ("-" + currMedals.ToString());
        }
        medal._Label.text = medalCount;
        medal.gameObject.SetActive(true);
        mMedalWidgets.Add(medal);
    }

    private void HighlightPlayer()
    {
        // The first call creates the background under the slot holding the local player,
        // preferring slot 1; later calls only reactivate it. If neither slot is local, nothing is
        // created and the next call tries again.
        if (mPlayerBG == null)
        {
            if (_Player1.pPlayer != null && _Player1.pPlayer.IsLocal)
            {
                mPlayerBG = Utilities.Instantiate<UISprite>(GuiSingleton<UIKOTournamentTree>.Instance._PlayerBG, "PlayerBackground", _Player1._ParentWidget.transform);
            }
            else if (_Player2.pPlayer != null && _Player2.pPlayer.IsLocal)
            {
                mPlayerBG = Utilities.Instantiate<UISprite>(GuiSingleton<UIKOTournamentTree>.Instance._PlayerBG, "PlayerBackground", _Player2._ParentWidget.transform);
            }
        }
        else
        {
            mPlayerBG.gameObject.SetActive(true);
        }
    }

    public void DestroyPlayerBG()
    {
        // The field is not nulled, but after Unity destroys the sprite it compares equal to null,
        // so HighlightPlayer creates a new one.
        if (mPlayerBG != null)
        {
            GameObject.Destroy(mPlayerBG.gameObject);
        }
    }

    public void OnClickShowProfile(UIPlayer uiPlayer)
    {
        if (uiPlayer != null && uiPlayer.pPlayer != null)
        {
            // Bots are detected by the bot UUID prefix appearing in the UserID, and their profile
            // is built from data held locally instead of fetched by ID.
            if (uiPlayer.pPlayer.UserID.Contains(MultiplayerBotManager.pInstance.GetBotUUIDPrefix()))
            {
                KOTournamentBotPlayer koBotPlayer = uiPlayer.pPlayer as KOTournamentBotPlayer;
                UserData userData = new UserData();
                userData.PlayerName = koBotPlayer.Name;
                userData.UUID = koBotPlayer.UserID;
                userData.Country = koBotPlayer.CountryID;
                userData.CurrentMedals = koBotPlayer.CurrentMedal;
                userData.BuddyCode = koBotPlayer.BuddyCode;
                MultiplayerBotProfilePageData.TournamentProfileData[] tournamentProfileData = koBotPlayer.TournamentStats.TournamentProfileData;
                for (int ctrIndex = 0; ctrIndex < tournamentProfileData.Length; ctrIndex++)
                {
                    // When a tournament ID repeats, the first entry's win count is kept.
                    if (!userData.TournamentsWon.ContainsKey(tournamentProfileData[ctrIndex]._TournamentID))
                    {
                        userData.TournamentsWon.Add(tournamentProfileData[ctrIndex]._TournamentID, tournamentProfileData[ctrIndex]._TotalWins);
                    }
                }
                KOBotProfileStats profileStats = new KOBotProfileStats();
                profileStats.TotalGoals = koBotPlayer.TotalGoals;
                profileStats.TotalMatchesPlayed = koBotPlayer.TotalMatchesPlayed;
                profileStats.TotalMatchesWon = koBotPlayer.TotalMatchesWon;
                profileStats.TotalMedalsWon = koBotPlayer.TotalMedalsWon;
                profileStats.WinningStreak = koBotPlayer.WinningStreak;
                UiProfile.ShowUiForBot(koBotPlayer.pAvatarPicture, userData, profileStats);
            }
            else
            {
                UiProfile.ShowUi(uiPlayer.pPlayer.UserID);
            }
        }
    }

    IEnumerator UpdatePlayerData(KOTournamentPlayer player, UIPlayer uiPlayer)
    {
        // WaitUntil checks the condition once per frame and waits with no timeout.
        yield return new WaitUntil(()=>(player.CustomisedAvatarData != null && player.pAvatarPicture != null));
        uiPlayer.OnPlayerJoining(player);
    }

    public void Reset()
    {
        _ShowMatchTimer = false;
        _Status.text = Localization.Get("waiting_for_players");
        _Status.color = Color.white;
        DestroyPlayerBG();
        _Player1._WinAnimGroup.gameObject.SetActive(false);
        _Player2._WinAnimGroup.gameObject.SetActive(false);
        // Each medal object is destroyed before the list is cleared, so the next match starts with
        // no leftover widgets.
        for (int ctr = 0; ctr < mMedalWidgets.Count; ctr++)
        {
            GameObject.Destroy(mMedalWidgets[ctr].gameObject);
        }
        mIsTreeCenteredOnThisMatch = false;
        mMedalWidgets.Clear();
    }
    #endregion
}
/// <summary>
/// Plain container filled in OnClickShowProfile from a bot player's totals and passed to
/// UiProfile.ShowUiForBot.
/// </summary>
public class KOBotProfileStats
{
    public int TotalMedalsWon;
    public int TotalMatchesPlayed;
    public int TotalMatchesWon;
    public int WinningStreak;
    public int TotalGoals;
}
/// <summary>
/// Serializable wrapper around an array of per-tournament profile records.
/// </summary>
[Serializable]
public class KOBotTournamentStats
{
    public MultiplayerBotProfilePageData.TournamentProfileData[] TournamentProfileData;
}
