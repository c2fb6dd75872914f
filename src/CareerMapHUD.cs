/*
 * Drives the career map HUD: it shows currency, lives or the unlimited-energy timer, the
 * tournament reset timer and rank, the free kick cooldown, a sale promo and a drop-down of free
 * rewards paid for by video ads. Start subscribes to the energy, currency, sale, tutorial, free
 * kick and purchase events, applies the current state once and wires each button's onClickBegin.
 * Show recomputes the player level, the multiplayer and tournament highlights and the locker room
 * badge, while Update polls the promo and tournament timers and closes the reward drop-down on an
 * outside tap. Navigation buttons show the loading panel and go through ShowTransition, which
 * changes state after a delay and then hides the HUD. Free video rewards are limited per type and
 * per calendar day by a date and a count stored in UserData.
 */
using UnityEngine;
using System.Collections;
using System.Globalization;
using System;
using static Data;
using SelneRa.Facebook;
using SelneRa;
using Facebook.Unity;

public class CareerMapHUD : GuiPanel
{
    public UILabel      _CrownsText;
    public UILabel      _CashText;
    public UILabel      _BallsText;
    public UILabel      _LivesText;
    public UILabel      _LivesRefillTimerTxt;
    public UILabel      _UnlimitedTimer;
    public UILabel      _UnlimitedBoosterTxt;
    public UILabel      _TournamentTimerText;
    public UILabel      _TournamentRankText;
    public GameObject   _TournamentHighlight;
    public UIGrid       _PromoGrid;

    public UISprite     _UnlimitedSprite;
    public CGWidget     _CrownsBtn;
    public CGWidget     _CashBtn;

    public UIButton _SalePromoButton;
    public UILabel  _SalePromoOffer;
    public UILabel  _SalePromoTimer;

    public UIButton     _LivesBtn;
    public UIButton     _ChallengeFriends;
    public UIButton     _GiftsBtn;
    public UIButton     _ClashBtn;
    public UIButton     _MultiplayerBtn;
    public UIButton     _LockerBtn;



    public CGWidget     _LockerRoomNotifications;

    public CGWidget     _FreekKickBtn;
    public CGWidget     _FreeKickTimer;
    public Anim3D       _FreeKickHighlight;
    public Anim3D       _MultiplayerHighlight;

    public GameObject   _DummyMask;

    /// <summary>
    /// Set to true the first time the free kick timer reports time left. Nothing in this class
    /// clears it, so the activation branch in HandleonFreeKickTimerUpdate runs at most once per
    /// instance.
    /// </summary>
    private bool        mSetKickState = false;

    /// <summary>
    /// Divisor for the level at which the multiplayer highlight plays. Show replaces it with
    /// _RepeaterLevel once the level reaches it. With the defaults 6 and 3, levels 6, 9 and 12
    /// highlight, and level 3 reached before 6 does not.
    /// </summary>
    public int          _InitialRepeatLevel = 6;
    public int          _RepeaterLevel = 3;

    /// <summary>
    /// Result of the last CheckCurrentUserLevel; OnClickMultiplayer reads it to decide whether to
    /// hide the highlight.
    /// </summary>
    bool mPlayMultiplayerHighlight = false;
    bool mPlayingTournamentHighlight = false;
    /// <summary>
    /// True once the player opened multiplayer at a highlighted level; keeps the highlight hidden
    /// until Show sees a level that is no longer a multiple.
    /// </summary>
    bool mMultiplayerClicked;
    /// <summary>
    /// Number of entries in StageManager.CurrentStageMatchInfo, set in Show. It stays 0 until the
    /// first Show, and the &gt; 0 guard in CheckCurrentUserLevel then gives no highlight.
    /// </summary>
    int mCurrentLevel;
    float       mTournamentTimer    = 0;    //  This will only be used to update the tournament timer
    /// <summary>
    /// Counts down every frame and is reset only when the promo timer label is written. With no
    /// promo it keeps falling below zero, so the label updates on the first frame a promo exists.
    /// </summary>
    float mRefreshTimer = 0;
    public float _RefreshTimer = 1.0f;

    /// <summary>
    /// The free kick timer starts hidden, so Playhighlights treats free kick as ready unless a
    /// timer or activation event has shown it in the meantime.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        if (_FreeKickTimer != null)
        {
            _FreeKickTimer.gameObject.SetActive(false);
        }
    }

    void Start()
    {
        // Assigned before any handler runs, because OnEnergyUpdate and HandleUnlimitedEnergyUpdate
        // read mEnergyManager.
        mEnergyManager = EnergyManager.GetInstance();
        mEnergyManager.EnergyRefillCountdown += HandleEnergyRefillCountdown;
        mEnergyManager.OnEnergyUpdate += OnEnergyUpdate;
        mEnergyManager.OnUnlimitedEnergyStatusUpdate += HandleUnlimitedEnergyUpdate;
        mEnergyManager.UnlimitedEnergyCountdown += HandleUnlimitedEnergyCountdown;
        // When energy is full there is nothing to count down, so the refill label is hidden.
        mEnergyManager.OnEnergyFull += () =>
        {
            _LivesRefillTimerTxt.enabled = false;
        };

        SalePromoManager.AddListener(OnPromoSaleEvent);

        // Applies the current energy state once, so the lives area is right before any energy
        // event arrives.
        if (mEnergyManager.pIsUnlimitedEnergyOn)
        {
            HandleUnlimitedEnergyUpdate(true);
        }
        else
        {
            OnEnergyUpdate(mEnergyManager.EnergyCount, mEnergyManager.MaxEnergy);
        }

        // Every button below reacts on onClickBegin. The challenge and gifts buttons are the only
        // ones checked for null.
        UIEventListener.Get(_SalePromoButton.gameObject).onClickBegin += (GameObject go) =>
        {
            OnClickSalePromo();
        };

        UIEventListener.Get(_CrownsBtn.gameObject).onClickBegin += (GameObject go) =>
        {
            OnClickCrowns();
        };

        UIEventListener.Get(_CashBtn.gameObject).onClickBegin += (GameObject go) =>
        {
            OnClickCash();
        };

        UIEventListener.Get(_LivesBtn.gameObject).onClickBegin += (GameObject go) =>
        {
            OnClickLives();
        };

        UIEventListener.Get(_ClashBtn.gameObject).onClickBegin += (GameObject go) =>
        {
            OnClickTournament();
        };

        UIEventListener.Get(_MultiplayerBtn.gameObject).onClickBegin += (GameObject go) =>
        {
            OnClickMultiplayer();
        };
         
        UIEventListener.Get(_LockerBtn.gameObject).onClickBegin += (GameObject go) =>
        {
            OnClickLocker();
        };

        UIEventListener.Get(_FreekKickBtn.gameObject).onClickBegin += (GameObject go) =>
        {
            OnClickHandleFreeKick();
        };

        if (_ChallengeFriends != null)
        {
            UIEventListener.Get(_ChallengeFriends.gameObject).onClickBegin += (GameObject go) =>
            {
                OnChallengeClicked();
            };
        }

        if (_GiftsBtn != null)
        {
            UIEventListener.Get(_GiftsBtn.gameObject).onClickBegin += (GameObject go) =>
            {
                OnClickHandleGift();
            };
        }
       
        PlayerIOManager.UserData.OnCurrencyUpdate += HandleCurrencyUpdate;
        // Fills the currency labels now rather than waiting for the first currency event.
        HandleCurrencyUpdate();

        TutorialManager.Instance.OnTutorialFinsihed+=HandleOnTutorialFinsihed;

        FreeKickManager.Instance.onFreeKickTimerUpdate += HandleonFreeKickTimerUpdate;
        FreeKickManager.Instance.OnActivateFreeKick += HandleOnActivateFreeKick;

        // The highlights wait three seconds so they start after the background and description
        // animations.
        StartCoroutine(Playhighlights(3.0f));

        _TournamentTimerText.gameObject.SetActive(true);

        ProductVersionController.Init();

        // OnItemPurchased removes itself after the first purchase. OnShown also removes it for
        // paying users.
        CGPurchaseManager.OnItemPurchased += OnItemPurchased;
    }

    /// <summary>
    /// The first purchase after subscribing hides the free reward widget and its up arrow for the
    /// rest of this instance's life, then lays out the promo grid again without it.
    /// </summary>
    void OnItemPurchased(UnityEngine.Purchasing.Product inItem, string inText)
    {
        _UpArrow.gameObject.SetActive(false);
        _FreeRewardWidget.transform.gameObject.SetActive(false);

        if (_PromoGrid != null)
        {
            _PromoGrid.Reposition();
        }

        CGPurchaseManager.OnItemPurchased -= OnItemPurchased;
    }

    /// <summary>
    /// Shows or hides the container that holds the sale button. For a discount of 30 the offer
    /// reads "30% " followed by the localized "off". The grid is laid out again after the
    /// visibility change.
    /// </summary>
    void OnPromoSaleEvent(bool isSaleActive)
    {
        _SalePromoButton.transform.parent.gameObject.SetActive(isSaleActive);
        
        if (SalePromoManager.pSalePromoItem != null)
        {
            _SalePromoOffer.text = SalePromoManager.pSalePromoItem._Discount.ToString()+ "% " + Localization.Get("off");
        }

        if (_PromoGrid != null)
        {
            _PromoGrid.Reposition();
        }
    }


    void OnClickSalePromo()
    {
        SalePromoPanel.ShowSalePromoPanel(false);
    }

    public override void Update()
    {
        base.Update();
        // The promo label is rewritten at most once every _RefreshTimer seconds, and only while a
        // sale item and the sale manager both exist.
        mRefreshTimer -= Time.deltaTime;
        if (SalePromoManager.pInstance!=null && SalePromoManager.pSalePromoItem != null && mRefreshTimer<0)
        {
            _SalePromoTimer.text = TimeUtilities.GetTimerStringShort(SalePromoManager.pInstance.pTimeRemaining);
            mRefreshTimer = _RefreshTimer;
        }
       // handle the tournament timer to update reset
        mTournamentTimer    += Time.deltaTime;
        // Once at least a second has built up, the counter goes back to 0 and any excess is
        // dropped. The label then shows the time left until the daily leaderboard reset.
        if (mTournamentTimer >= 1f)
        {
            mTournamentTimer    = 0;
            _TournamentTimerText.text   = TimeUtilities.GetTimerString(ServerTime.pGuestData.dailyLBReset);
        }

        // Polled only while the highlight is off. Once it turns on it stays on until Show runs
        // CheckForTournamentHighlight again.
        if (!mPlayingTournamentHighlight && _TournamentHighlight != null)
        {
            CheckForTournamentHighlight();
        }

        // A click whose world position falls outside the widget's absolute bounds closes the open
        // drop-down through OnFreeButtonClick. Only x and y are compared.
        if (mIsFreeRewardOpened && Input.GetMouseButtonDown(0))
        {
            Bounds bounds = NGUIMath.CalculateAbsoluteWidgetBounds(_FreeRewardWidget.transform);
            Vector3 pos = Input.mousePosition;
            pos = UICamera.currentCamera.ScreenToWorldPoint(pos);

            if (pos.x < bounds.min.x || pos.x > bounds.max.x || pos.y > bounds.max.y || pos.y < bounds.min.y)
            {
                OnFreeButtonClick();
            }
        }
    }

    protected override void OnShown()
    {
        base.OnShown();

        // Runs the sale handler with the current availability, because a change may have happened
        // while the HUD was hidden.
        OnPromoSaleEvent(SalePromoManager.IsSalePromoAvailable());
        bool isPayingUser = UserData.IsPayingUser();
        _UpArrow.gameObject.SetActive(false);
        // Paying users never see the free reward widget, so the purchase listener that would hide
        // it is removed too.
        if (isPayingUser)
        {
            _FreeRewardWidget.transform.gameObject.SetActive(false);
            CGPurchaseManager.OnItemPurchased -= OnItemPurchased;
        }

        if (_PromoGrid != null)
        {
            _PromoGrid.Reposition();
        }
    }

    IEnumerator Playhighlights(float inDelay)
    {
        //Wait for bg and desc anim to finish
        yield return new WaitForSeconds(inDelay);

        // Free kick counts as ready when its timer object is inactive. The multiplayer check uses
        // whatever level the last Show stored.
        PlayFreeKickHighlightsOnReady(!_FreeKickTimer.gameObject.activeSelf);
        CheckCurrentUserLevel();
    }

    /// <summary>
    /// true means a free kick cooldown is running: the button is disabled and the timer is shown.
    /// false re-enables the button and hides the timer.
    /// </summary>
    void HandleOnActivateFreeKick(bool inStatus)
    {
        if (_FreekKickBtn != null)
        {
            _FreekKickBtn.SetDisabled(inStatus);
        }
        if (_FreeKickTimer != null)
        {
            _FreeKickTimer.gameObject.SetActive(inStatus);
        }
    }

    /// <summary>
    /// Shows and plays the free kick highlight when ready; otherwise stops and hides it.
    /// </summary>
    void PlayFreeKickHighlightsOnReady(bool inFreeKickStatus)
    {
        if (_FreeKickHighlight != null)
        {
            _FreeKickHighlight.gameObject.SetActive(inFreeKickStatus);

            if (inFreeKickStatus)
            {
                _FreeKickHighlight.PlayDefaultAnim();
            }
            else
            {
                _FreeKickHighlight.Stop();
            }

        }
    }

    /// <summary>
    /// After the player has opened multiplayer at the current highlighted level, the highlight is
    /// forced off whatever inMultiplayerStatus says.
    /// </summary>
    void PlayMultiplayerHighlightsOnReady(bool inMultiplayerStatus)
    {
        if (_MultiplayerHighlight != null)
        {
            if (!mMultiplayerClicked)
            {
                _MultiplayerHighlight.gameObject.SetActive(inMultiplayerStatus);

                if (inMultiplayerStatus)
                {
                    _MultiplayerHighlight.PlayDefaultAnim();
                }
                else
                {
                    _MultiplayerHighlight.Stop();
                }
            }
            else
            {
                _MultiplayerHighlight.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Shows a popup with a localized title followed by " !" and an OK button. It is skipped when
    /// there is no GuiManager instance.
    /// </summary>
    void OnChallengeClicked()
    {
        PopupData data = new PopupData();
        data.title = Localization.Get("city_coming_soon").ToUpper() + " !"; 
        data.message = "challenge_frnds_coming_soon";
        data.showOk = true;
     
       if(Singleton<GuiManager>.Instance!=null)
       {
        Singleton<GuiManager>.Instance.popupPanel.ShowPanel(data);
       }
    }

    /// <summary>
    /// Example with divisor 3: level 9 gives 9 % 3 == 0 and a highlight, level 10 gives none, and
    /// level 0 gives none because of the &gt; 0 guard.
    /// </summary>
    void CheckCurrentUserLevel()
    {
        if (mCurrentLevel > 0 && (mCurrentLevel % _InitialRepeatLevel) == 0)
        {
            mPlayMultiplayerHighlight = true;
        }
        else
        {
            mPlayMultiplayerHighlight = false;
        }

        PlayMultiplayerHighlightsOnReady(mPlayMultiplayerHighlight);
    }


    /// <summary>
    /// obj is the seconds left on the free kick cooldown. A positive value activates the timer once
    /// and hides the highlight; later positive ticks only update the text. A value of 0 or less
    /// hides the timer and plays the highlight again.
    /// </summary>
    void HandleonFreeKickTimerUpdate(double obj)
    {
        if (_FreeKickTimer != null)
        {
            if (!mSetKickState && obj > 0)
            {
                HandleOnActivateFreeKick(true);
                mSetKickState = true;
                if (_FreeKickTimer != null)
                {
                    _FreeKickTimer.gameObject.SetActive(true);
                }
                PlayFreeKickHighlightsOnReady(false);                
            }
            else if(obj<=0)
            {
                if (_FreeKickTimer != null)
                {
                    _FreeKickTimer.gameObject.SetActive(false);
                }
                PlayFreeKickHighlightsOnReady(true);
            }
            
            // The sprite is visible only when no cooldown is left, matching what Show applies from
            // the timer object's active state.
            if (_FreeKickTimer._Sprite != null)
            {
                _FreeKickTimer._Sprite.gameObject.SetActive(obj <= 0);
            }
            // Uses the TimeSpan hour, minute and second components, so 3725 seconds shows
            // 01:02:05. Whole days are not shown: 25 hours reads 01:00:00.
            var time = TimeSpan.FromSeconds(obj);
            _FreeKickTimer.SetText(string.Format("{0:00}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds), true);
        }
    }

    /// <summary>
    /// The highlight is stopped before the connectivity check, so it is hidden even when the
    /// no-internet popup appears instead.
    /// </summary>
    void OnClickHandleFreeKick()
    {
        PlayFreeKickHighlightsOnReady(false);

        if (ConnectivityMonitor.pIsInternetAvailable)
        {
            if(Singleton<GuiManager>.Instance!=null)
            {
                GuiManager.ShowTransitionPanel("loading", UiTransitionPanel.TextPriority.Overridable);
                StartCoroutine(ShowTransition(Singleton<GuiManager>.Instance._TransitionDeay, "FreeKick"));
            }
            else
            {
                StartCoroutine(ShowTransition(0f, "FreeKick"));
            }
        }
        else
        {
            GuiManager.ShowNoInternetPopUp(null);
        }
    }

    void HandleOnHiddenGatePanel()
    {
        // Shows the HUD only if it is hidden; calling it while shown does nothing.
        if (!isShown) Show();
    }

    /// <summary>
    /// _CrownsBtn shows soft currency and _CashBtn hard currency. Both are refreshed on every
    /// currency event.
    /// </summary>
    void HandleCurrencyUpdate()
    {
        if (_CrownsBtn != null)
        {
            _CrownsBtn.SetText(PlayerIOManager.UserData.pSoftCurrency.ToString());
        }
        if (_CashBtn != null)
        {
            _CashBtn.SetText(PlayerIOManager.UserData.pHardCurrency.ToString());
        }
    }

    void HandleEnergyRefillCountdown(double inCountdownDuration)
    {
        // A negative remaining time is shown as 00:00.
        if (inCountdownDuration < 0)
        {
            inCountdownDuration = 0;
        }
        var time = TimeSpan.FromSeconds(inCountdownDuration);
        // Shows only the minute and second components, so 3725 seconds reads 02:05 and the hour is
        // dropped.
        _LivesRefillTimerTxt.text = String.Format("{0:00}:{1:00}", time.Minutes, time.Seconds);
    }

    void OnEnergyUpdate(int inCurrentEnergy, int inMaxEnergy)
    {
        // Example: 3 of 5 lives gives "3/5".
        _LivesText.text = inCurrentEnergy.ToString() + "/" + inMaxEnergy.ToString();

        // With unlimited energy on, the refill label stays enabled, though
        // HandleUnlimitedEnergyUpdate has already hidden its whole object. Otherwise it shows only
        // while energy is below the maximum.
        if (mEnergyManager.pIsUnlimitedEnergyOn)
        {
            _LivesRefillTimerTxt.enabled = true;
        }
        else
        {
            _LivesRefillTimerTxt.enabled = inCurrentEnergy < inMaxEnergy;
        }
    }

    void HandleUnlimitedEnergyUpdate(bool inTurnedOn)
    {
        // Switches between the lives count with its refill timer and the unlimited booster text,
        // timer and sprite.
        if (inTurnedOn)
        {
            _LivesText.gameObject.SetActive(false);
            _LivesRefillTimerTxt.gameObject.SetActive(false);
            _UnlimitedBoosterTxt.gameObject.SetActive(true);
            _UnlimitedTimer.gameObject.SetActive(true);
            _UnlimitedSprite.gameObject.SetActive(true);
        }
        else
        {
            _UnlimitedBoosterTxt.gameObject.SetActive(false);
            _UnlimitedTimer.gameObject.SetActive(false);
            _UnlimitedSprite.gameObject.SetActive(false);
            _LivesText.gameObject.SetActive(true);
            _LivesRefillTimerTxt.gameObject.SetActive(true);
            // Brings the count and refill-timer visibility up to date, since they may have changed
            // while hidden.
            OnEnergyUpdate(mEnergyManager.EnergyCount, mEnergyManager.MaxEnergy);
        }
    }

    void HandleUnlimitedEnergyCountdown(double inCountdownTime)
    {
        // A negative time means unlimited energy has run out. The refill label is disabled and the
        // timer shows 00:00:00.
        if (inCountdownTime < 0)
        {
            _LivesRefillTimerTxt.enabled = false;
            inCountdownTime = 0;
        }
        var time = TimeSpan.FromSeconds(inCountdownTime);
        _UnlimitedTimer.text = string.Format("{0:00}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds);
    }

    void OnClickBegin()
    {
        // OnBuyLivesPanelLoaded hides the cursor again on both completion and error.
        UiLoadingCursor.Show(true);
    }

    void OnClickGifts()
    {
        Debug.LogError("OnClickGifts : IMPLEMENT ME");
    }
   
    public void OnClickLives()
    {
        // The buy-lives panel is loaded from the asset bundle on the first click and cached in
        // _BuyLivesPanel; later clicks just show it.
        if (_BuyLivesPanel == null)
        {
            ResourceManager.Load("buylives.unity3d/Panel - BuyLives", OnBuyLivesPanelLoaded, ResourceManager.ResourceType.Object);
        }
        else
        {
            _BuyLivesPanel.Show();
        }
    }

    /// <summary>
    /// Either set in the inspector, which skips loading, or filled in by OnBuyLivesPanelLoaded.
    /// </summary>
    public LivesRefillPanel _BuyLivesPanel;

    public override void Show(bool animate = true)
    {
        base.Show(animate);
        // Only the crowns text is written here; the crowns button label follows currency events.
        _CrownsText.text = PlayerIOManager.UserData.pSoftCurrency.ToString();

        if (_BallsText != null)
        {
            _BallsText.text = StageManager.Instance.GetBallsEarned().ToString();
        }

        PlayerIOManager.UserData.RefreshData();

        // The level is the number of stage match entries.
        mCurrentLevel = StageManager.CurrentStageMatchInfo.Length;

        // This overwrites the field, so the switch to _RepeaterLevel lasts for the life of this
        // instance.
        if(mCurrentLevel >= _InitialRepeatLevel)
        {
            _InitialRepeatLevel = _RepeaterLevel;
        }

        // The clicked flag is cleared at the first level that is not a multiple, so the highlight
        // can return at the next multiple. With divisor 3, a click at 9 keeps it hidden at 9,
        // level 10 clears the flag, and 12 highlights again.
        if (mCurrentLevel % _InitialRepeatLevel != 0)
        {
            mMultiplayerClicked = false;
        }

        CheckCurrentUserLevel();
        CheckForNotifications();

        // The free kick sprite shows only while the timer object is inactive, meaning no cooldown
        // is shown.
        if (_FreeKickTimer != null && _FreeKickTimer._Sprite != null)
        {
            _FreeKickTimer._Sprite.gameObject.SetActive(!_FreeKickTimer.gameObject.activeSelf);
        }

        if (_TournamentHighlight != null)
        {
            CheckForTournamentHighlight();
        }
    }

    /// <summary>
    ///     Check for the current state of the tournament highlight
    /// </summary>
    void CheckForTournamentHighlight()
    {
        // Without a stored NextPlayTime, or with one that does not parse, the value
        // equals the current time. The strict comparison below then gives no
        // highlight.
        DateTime tNextAllowedPlayTime = ServerTime.pCurrentTime;
        DateTime tSavedPlayTime;
        // The stored value is cast to string before parsing, and parsing uses the invariant
        // culture.
        if (UserData.HasKey("NextPlayTime") && DateTime.TryParse((string) UserData.GetData("NextPlayTime"), CultureInfo.InvariantCulture, DateTimeStyles.None, out tSavedPlayTime))
            tNextAllowedPlayTime    = tSavedPlayTime;

        // If we are passed the reset time, show highlight
        mPlayingTournamentHighlight = (tNextAllowedPlayTime < ServerTime.pCurrentTime);

        // The result is also what stops Update from polling this check while the highlight is on.
        _TournamentHighlight.SetActive(mPlayingTournamentHighlight);
    }

    /// <summary>
    /// On the players rank / position in the leaderboard received
    /// </summary>
    void OnGetUserRank(WebServiceEvent inEvent, string inData, object inUserData)
    {
        // Only a completed request with a rank label present is handled. Other events, and ranks
        // that do not parse, leave the previous text in place.
        if(inEvent == WebServiceEvent.COMPLETE && _TournamentRankText != null)
        {
            int tRank   = 0;
            if(!int.TryParse(inData, out tRank))
            {
                CGDebug.LogError("Failed to parse player rank.");
                return;
            }
            // Uses en-US digit grouping, so 12345 shows as "# 12,345".
            _TournamentRankText.text    = "# " + tRank.ToString("N0", CultureInfo.CreateSpecificCulture("en-US"));
        }
    }

    void HandleOnTutorialFinsihed(Tutorial obj)
    {
        // The tournament and store branches unsubscribe before acting, so later tutorial
        // completions no longer reach this HUD. The multiplayer branch keeps the subscription.
        if (obj.gameObject.name == "TutorialTournament")
        {
            TutorialManager.Instance.OnTutorialFinsihed -= HandleOnTutorialFinsihed;
            OnClickTournament();
        }
        else if (obj.gameObject.name == "TutorialMultiplayer")
        {
            OnClickMultiplayer();
        }
        else if(obj.gameObject.name == "TutorialStore")
        {
            TutorialManager.Instance.OnTutorialFinsihed -= HandleOnTutorialFinsihed;
            OnClickCash();
        }
    }

    void OnClickLocker()
    {
        // The coroutine starts before the loading panel is shown, but it waits the delay before
        // changing state, so the panel is already up by then. This button has no connectivity
        // check.
        if(Singleton<GuiManager>.Instance!=null)
        {
            StartCoroutine(ShowTransition(Singleton<GuiManager>.Instance._TransitionDeay, "Locker Room"));
            GuiManager.ShowTransitionPanel("loading", UiTransitionPanel.TextPriority.Overridable);
        }
        else
        {
            StartCoroutine(ShowTransition(0f, "Locker Room"));
        }
    }

    public void OnClickMultiplayer()
    {
        // Reads the level again from StageManager rather than from mCurrentLevel, using the
        // current divisor.
        if (StageManager.CurrentStageMatchInfo.Length % _InitialRepeatLevel == 0)
        {
            mMultiplayerClicked = true;

            if(mPlayMultiplayerHighlight)
            {
                PlayMultiplayerHighlightsOnReady(false);
            }
        }

        if (ConnectivityMonitor.pIsInternetAvailable)
        {
            if(Singleton<GuiManager>.Instance!=null)
            {
                // Puts the player model in Home position before the transition starts.
                Singleton<PlayerModelAligner>.Instance.SetPositionMode(PositionMode.Home);
        		GuiManager.ShowTransitionPanel("loading", UiTransitionPanel.TextPriority.Overridable);
                StartCoroutine(ShowTransition(Singleton<GuiManager>.Instance._TransitionDeay, "Multiplayer"));
            }
            else
            {
                StartCoroutine(ShowTransition(0f, "Multiplayer"));
            }
        }
        else
        {
            GuiManager.ShowNoInternetPopUp(null);
        }
    }

    /// <summary>
    /// "FreeKick" starts a free kick. Any other string is passed to DalvarenFSM as a state name and
    /// must match one exactly. The HUD hides only after the delay, behind the loading panel.
    /// </summary>
    IEnumerator ShowTransition(float inDelay, string inState)
    {
        yield return new WaitForSeconds(inDelay);

        if (inState != "FreeKick")
        {
            DalvarenFSM.pInstance.ChangeState(inState);
        }
        else 
        {
            FreeKickManager.Instance.InitializeFreeKick(true);
        }

        Hide();
    }

    void CheckForNotifications()
    {
        // The badge is hidden first, so with no articles it stays hidden. With 3 articles it shows
        // "3".
        _LockerRoomNotifications._Sprite.gameObject.SetActive(false);

        if(Persistent._Articles != null && Persistent._Articles.Count > 0)
        {
            _LockerRoomNotifications._Sprite.gameObject.SetActive(true);
            _LockerRoomNotifications.SetText(Persistent._Articles.Count.ToString());
        }
    }

    void OnClickTournament()
    {
        LoadTournament();
    }

    void LoadTournament()
    {
        if (ConnectivityMonitor.pIsInternetAvailable)
        {
            // Records the realtimeSinceStartup at which the league was entered; this only happens
            // when online.
            PlayerPrefs.SetFloat("LeagueEnteredTime", Time.realtimeSinceStartup);

            if (Singleton<GuiManager>.Instance != null)
            {
                GuiManager.ShowTransitionPanel("loading", UiTransitionPanel.TextPriority.Overridable);
                // "Blitz Pre Match" must match a DalvarenFSM state name exactly.
                StartCoroutine(ShowTransition(Singleton<GuiManager>.Instance._TransitionDeay, "Blitz Pre Match"));
            }
            else
            {
                StartCoroutine(ShowTransition(0f, "Blitz Pre Match"));
            }
        }
        else
        {
            GuiManager.ShowNoInternetPopUp(null);
        }
    }
   
    void OnClickCash()
    {
        // The cash button opens the hard-currency store and the crowns button the soft-currency
        // one.
        Singleton<PurchaseManager>.Instance.ShowPurchaseUI(CurrencyType.HardCurrency);
    }

    void OnClickCrowns()
    {
        Singleton<PurchaseManager>.Instance.ShowPurchaseUI(CurrencyType.SoftCurrency);
    }

    /// //////////////////////////////////// MISC /////////////////////////////////////////

    void OnBuyLivesPanelLoaded(ResourceEvent inEvent, string inUrl, object inObject, object inData)
    {
        // The loaded prefab is instantiated under "[UI]/Anchor/StatePanels". Local position and
        // scale are reset because setting transform.parent keeps the world transform. The panel is
        // cached and shown. On error only the cursor is hidden; other events are ignored.
        if (inEvent.Equals(ResourceEvent.COMPLETE))
        {
            GameObject tObject = (GameObject)GameObject.Instantiate((GameObject)inObject);
            GameObject tGrid = GameObject.Find("[UI]/Anchor/StatePanels").transform.gameObject;
            tObject.transform.parent = tGrid.transform;
            tObject.transform.localPosition = Vector3.zero;
            tObject.transform.localScale = Vector3.one;
            _BuyLivesPanel = tObject.GetComponent<LivesRefillPanel>();
            _BuyLivesPanel.Show();

            UiLoadingCursor.Show(false);
        }
        else if (inEvent.Equals(ResourceEvent.ERROR))
        {
            UiLoadingCursor.Show(false);
        }
    }

    void OnClickHandleGift()
    {
        if (ConnectivityMonitor.pIsInternetAvailable)
        {          
            // A logged-in user gets the gifting panel at once. Otherwise the three load events are
            // subscribed before the connect panel opens, so none is missed.
            if (FacebookManager.pIsLoggedIn)
            {
                LoadGiftingUI(true);
            }
            else
            {
                FacebookManager.Instance.OnReadRequests += OnReadRequestEvent;
                FacebookManager.Instance.OnGetFriends += OnGetFriendsEvent;
                FacebookManager.Instance.OnReadGiftsState += OnReadGiftsState;                 
                FacebookConnectPanel.Show(OnClickConnectToFB, OnCancelConnectToFB);
            }
        }
        else
        {
            GuiManager.ShowNoInternetPopUp(null);
        }
    }

    /// <summary>
    /// Opens the gifting UI as soon as the user chooses to connect. The load handlers open it again
    /// once all three loads have also finished.
    /// </summary>
    void OnClickConnectToFB()
    {
        mCallBackReeived = true;
        LoadGiftingUI(true);
    }

    void OnCancelConnectToFB()
    {      
        // Removes the three load handlers so a cancelled connect leaves nothing behind.
        FacebookManager.Instance.OnReadRequests -= OnReadRequestEvent;
        FacebookManager.Instance.OnGetFriends -= OnGetFriendsEvent;
        FacebookManager.Instance.OnReadGiftsState -= OnReadGiftsState;       
    }

    /// <summary>
    /// Each flag is only ever set to true in this class, so once all four are set, the load
    /// handlers stop waiting on any later gift click.
    /// </summary>
    bool mFriendListLoaded = false;   
    bool mRequestListLoaded = false;
    bool mReadGiftsState = false;
    bool mCallBackReeived = false;

    /// <summary>
    /// Each of the three load handlers removes itself, ignores the status it gets, and opens the
    /// gifting UI only if it is the last of the three to arrive after the connect click.
    /// </summary>
    void OnGetFriendsEvent(bool status)
    {
        FacebookManager.Instance.OnGetFriends -= OnGetFriendsEvent;
        mFriendListLoaded = true;
        if (mCallBackReeived && mFriendListLoaded && mRequestListLoaded && mReadGiftsState)
        {
            LoadGiftingUI(true);
        }      
    }

    void OnReadRequestEvent(bool status)
    {
        FacebookManager.Instance.OnReadRequests -= OnReadRequestEvent;       
        mRequestListLoaded = true;       
        if (mCallBackReeived && mFriendListLoaded && mRequestListLoaded && mReadGiftsState)
        {
            LoadGiftingUI(true);
        }
    }

    void OnReadGiftsState(bool status)
    {
        FacebookManager.Instance.OnReadGiftsState -= OnReadGiftsState;
        mReadGiftsState = true;
        if (mCallBackReeived && mFriendListLoaded && mRequestListLoaded && mReadGiftsState)
        {
            LoadGiftingUI(true);
        }
    }

    /// <summary>
    /// false shows the connection-failed popup; true shows the connected message and instantiates
    /// "Panel - Gifting" from Resources under the overlay panels. Every call in this class passes
    /// true.
    /// </summary>
    void LoadGiftingUI(bool status)
    {
        if (status)
        {
            GuiManager.ShowConnectedToFBMessage();
        }
        else
        {
            Singleton<GuiManager>.Instance.popupPanel.ShowPanel(Localization.Get("fb_conn_failed"), false);
        }

        if (status)
        {
            GameObject tObject = ResourceManager.LoadFromResources<GameObject>("Panel - Gifting");

            if (tObject != null)
            {
                GameObject temp = GameObject.Instantiate(tObject);
                temp.transform.parent = Singleton<GuiManager>.Instance._OverlayPanels;
                temp.transform.localPosition = Vector3.zero;
                temp.transform.localScale = Vector3.one;
                GiftsPanel gfPanel = temp.GetComponent<GiftsPanel>();
                gfPanel.Show();
            }
        }
    }

    
    /// <summary>
    /// True while the free reward drop-down is open. Update uses it to close the drop-down on a tap
    /// outside it.
    /// </summary>
    bool mIsFreeRewardOpened = false;
    public GameObject _FreeRewardWidget;
    public Anim3D _FreeRewardAnim;
    public UIButton _FreeEnergyButton;
    public UIButton _FreeCoinsButton;
    public UIButton _FreeCashButton;
    public GameObject _FreeEnergyButtonShiner;
    public GameObject _FreeCoinsButtonShiner;
    public GameObject _FreeCashButtonShiner;

    public UIWidget _DownArrow;
    public UIWidget _UpArrow;

    /// <summary>
    /// UserData keys holding, for each reward type, the date of the first reward of the current day
    /// and how many rewards were claimed that day.
    /// </summary>
    const string mLastVideoEnergyRefillTime = "LastVidEnergyRefill";
    const string mVideoEnergyRefillCount = "VidEnergyRefillCount";
    const string mCoinsLastVideoRewardTime = "CoinsLastVidReward";
    const string mCoinsVideoRewardCount = "CoinsVidRewardCount";
    const string mCashVideoRewardCount = "CashVidRewardCount";
    const string mCashLastVideoRewardTime = "CashLastVidReward";

     EnergyManager mEnergyManager;
    /// <summary>
    /// Loaded by CheckFreeEnergyButtonStatus and SetWatchAdButtonStatus when the drop-down opens.
    /// OnCollectRewards increments them and writes them back.
    /// </summary>
    int mFreeEnergyVidCount = 0;
    int mFreeCoinsVidCount = 0;
    int mFreeCashVidCount = 0;
    /// <summary>
    /// Remembers which reward button started the ad, so the ad callback and OnCollectRewards pay
    /// out the right type.
    /// </summary>
    VideoRewardTypes mLastRewardTypeClicked = VideoRewardTypes.Energy;

    public void OnFreeButtonClick()
    {
        // Each call flips the drop-down state. Button availability is recalculated only when the
        // drop-down opens, then the in or out animation plays.
        mIsFreeRewardOpened = !mIsFreeRewardOpened;

        string animName = mIsFreeRewardOpened ? "OnClick_In" : "OnClick_Out";

        _UpArrow.gameObject.SetActive(mIsFreeRewardOpened);
        _DownArrow.gameObject.SetActive(!mIsFreeRewardOpened);
        if (mIsFreeRewardOpened)
        {
            CheckFreeEnergyButtonStatus();
            SetWatchAdButtonStatus();
        }

        _FreeRewardAnim.Play(animName);
    }

    public void OnFreeHeartClick()
    {
        // The reward type is stored before the ad is requested, so VideoAdStateHandler knows what
        // to pay. Offline, the no-internet popup is shown instead.
        if (ConnectivityMonitor.pIsInternetAvailable)
        {
            mLastRewardTypeClicked = VideoRewardTypes.Energy;
            RenbevikAdManager.ShowRewardAds(mLastRewardTypeClicked, VideoAdStateHandler, "CareerMapFreeEnergyButton");
        }
        else
        {
            ShowNoInternetPopUp();
        }
    }

    public void OnFreeCoinsClick()
    {
        if (ConnectivityMonitor.pIsInternetAvailable)
        {
            mLastRewardTypeClicked = VideoRewardTypes.Coins;
            RenbevikAdManager.ShowRewardAds(mLastRewardTypeClicked, VideoAdStateHandler, "CareerMapFreeCashButton");
        }
        else
        {
            ShowNoInternetPopUp();
        }
    }
    
    public void OnFreeCashClick()
    {
        if (ConnectivityMonitor.pIsInternetAvailable)
        {
            mLastRewardTypeClicked = VideoRewardTypes.Cash;
            RenbevikAdManager.ShowRewardAds(mLastRewardTypeClicked, VideoAdStateHandler, "CareerMapFreeGoldButton");
        }
        else
        {
            ShowNoInternetPopUp();
        }
    }

    /// <summary>
    /// Enables the free energy button only when energy is not full and the player is under the
    /// daily limit. With no saved date, or a saved date on an earlier day, the button is enabled.
    /// On the same day the stored count must be below the maximum: with a maximum of 3, a count of
    /// 2 enables it and 3 disables it. A saved date later than today disables it.
    /// </summary>
    void CheckFreeEnergyButtonStatus()
    {
        bool isItemActive = false;
        string timeSavedData = (string)UserData.GetData(mLastVideoEnergyRefillTime, string.Empty);
        // Reset to 0 so that on a new day OnCollectRewards sees 0 and writes a fresh date.
        mFreeEnergyVidCount = 0;

        if (mEnergyManager == null)
        {
            mEnergyManager = EnergyManager.GetInstance();
        }

        if (!mEnergyManager.pHasFullEnergy)
        {

            if (string.IsNullOrEmpty(timeSavedData))
            {
                isItemActive = true;
            }
            else
            {
                // The stored time is written with DateTime.ToString in the invariant culture; a
                // value that does not parse stays
                // DateTime.MinValue and counts as an earlier day.
                DateTime lastTimeSaved;
                DateTime.TryParse(timeSavedData, CultureInfo.InvariantCulture, DateTimeStyles.None, out lastTimeSaved);

                // Only calendar dates are compared: saved at 23:59 and checked at 00:01 the next
                // day gives Days == 1.
                TimeSpan difference = ServerTime.pCurrentTime.Date.Subtract(lastTimeSaved.Date);

                if (difference.Days == 0)
                {
                    //Last energy refill was today. Check how many times.
                    mFreeEnergyVidCount = (int)UserData.GetData(mVideoEnergyRefillCount, 0);

                    if (mFreeEnergyVidCount < CGAdManager.GetMaxRewardsAdsPerDay(VideoRewardTypes.Energy))
                    {
                        isItemActive = true;
                    }
                }
                else if (difference.Days > 0)
                {
                    isItemActive = true;
                }
            }
        }

        if (_FreeEnergyButton != null)
        {
            _FreeEnergyButton.isEnabled = isItemActive;

            // The shiner follows the button's enabled state.
            if (_FreeEnergyButtonShiner != null && !isItemActive)
            {
                _FreeEnergyButtonShiner.gameObject.SetActive(false);
            }
            else if (_FreeEnergyButtonShiner != null)
            {
                _FreeEnergyButtonShiner.gameObject.SetActive(true);
            }
        }
    }

    void VideoAdStateHandler(object inSender, AdState inState)
    {
        // Only a finished ad close shows the reward popup, with the value for the stored type;
        // collecting calls OnCollectRewards. Every other state is only logged.
        if (inState == AdState.AdCloseFinish)
        {
            int rewardValue = CGAdManager.GetRewardValueForType(mLastRewardTypeClicked);
            Singleton<GuiManager>.Instance._VideoRewardPopupPanel.ShowRewardPopup(mLastRewardTypeClicked, rewardValue, Localization.Get(CGAdManager.pVideoRewardsText), OnCollectRewards);
        }
        else
        {
            CGDebug.Log("Failed to load the video ad");
        }
    }

    /// <summary>
    /// Grants the reward for the type stored at click time. The date is written only when the count
    /// is 0, which means the first reward of the day. The count is then incremented, stored and
    /// saved, and the buttons are rechecked. Example: the first energy ad of a day writes today's
    /// date and stores count 1.
    /// </summary>
    void OnCollectRewards()
    {
        if (mLastRewardTypeClicked == VideoRewardTypes.Energy)
        {
            int energyValue = CGAdManager.GetRewardValueForType(VideoRewardTypes.Energy);

            mEnergyManager.AddEnergy(energyValue, true);

            if (mFreeEnergyVidCount == 0)
            {
                UserData.AddData(mLastVideoEnergyRefillTime, ServerTime.pCurrentTime.ToString(CultureInfo.InvariantCulture));
            }
            mFreeEnergyVidCount++;

            UserData.AddData(mVideoEnergyRefillCount, mFreeEnergyVidCount);
            UserData.Save();

            CheckFreeEnergyButtonStatus();
        }
        else if (mLastRewardTypeClicked == VideoRewardTypes.Coins)
        {
            VideoRewardTypes type = VideoRewardTypes.Coins;
            int coinsValue = CGAdManager.GetRewardValueForType(type);

            PlayerIOManager.UserData.AddCurrency(CurrencyType.SoftCurrency, coinsValue);

            if (mFreeCoinsVidCount == 0)
            {
                UserData.AddData(mCoinsLastVideoRewardTime, ServerTime.pCurrentTime.ToString(CultureInfo.InvariantCulture));
            }
            mFreeCoinsVidCount++;

            UserData.AddData(mCoinsVideoRewardCount, mFreeCoinsVidCount);
            UserData.Save();

            SetWatchAdButtonStatus();
        }
        else if (mLastRewardTypeClicked == VideoRewardTypes.Cash)
        {
            VideoRewardTypes type = VideoRewardTypes.Cash;
            int cashValue = CGAdManager.GetRewardValueForType(type);

            PlayerIOManager.UserData.AddCurrency(CurrencyType.HardCurrency, cashValue);

            if (mFreeCashVidCount == 0)
            {
                UserData.AddData(mCashLastVideoRewardTime, ServerTime.pCurrentTime.ToString(CultureInfo.InvariantCulture));
            }
            mFreeCashVidCount++;

            UserData.AddData(mCashVideoRewardCount, mFreeCashVidCount);
            UserData.Save();

            SetWatchAdButtonStatus();
        }
    }

    void ShowNoInternetPopUp()
    {
        // Any popup already open is hidden first, so the no-internet popup does not appear on top
        // of it.
        if (Singleton<GuiManager>.Instance.popupPanel.isShown) 
        {
            Singleton<GuiManager>.Instance.popupPanel.HidePanel();
        }
        GuiManager.ShowNoInternetPopUp(null);
    }

    /// <summary>
    /// Applies the same daily rules as CheckFreeEnergyButtonStatus to coins and cash separately,
    /// without an energy-full condition. Both counts are reset first, so a new day starts from 0.
    /// </summary>
    void SetWatchAdButtonStatus()
    {
        bool isVideoCoinsActive = false;
        bool isVideoCashActive = false;

        string lastVidCoinsTime = string.Empty;
        string lastVidCashTime = string.Empty;

        lastVidCoinsTime = (string)UserData.GetData(mCoinsLastVideoRewardTime, string.Empty);
        lastVidCashTime = (string)UserData.GetData(mCashLastVideoRewardTime, string.Empty);

        mFreeCoinsVidCount = 0;
        mFreeCashVidCount = 0;

        #region VIDEO COINS

        if (string.IsNullOrEmpty(lastVidCoinsTime))
        {
            isVideoCoinsActive = true;
        }
        else
        {

            DateTime lastSavedTime;
            DateTime.TryParse(lastVidCoinsTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out lastSavedTime);

            // Calendar days only; a saved date later than today leaves the coins button disabled.
            TimeSpan difference = ServerTime.pCurrentTime.Date.Subtract(lastSavedTime.Date);

            if (difference.Days == 0)
            {
                mFreeCoinsVidCount = (int)UserData.GetData(mCoinsVideoRewardCount, 0);

                if (mFreeCoinsVidCount < CGAdManager.GetMaxRewardsAdsPerDay(VideoRewardTypes.Coins))
                {
                    isVideoCoinsActive = true;
                }
            }
            else if (difference.Days > 0)
            {
                isVideoCoinsActive = true;
            }
        }

        #endregion

        #region VIDEO CASH

        if (string.IsNullOrEmpty(lastVidCashTime))
        {
            isVideoCashActive = true;
        }
        else
        {

            DateTime lastSavedTime;
            DateTime.TryParse(lastVidCashTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out lastSavedTime);

            // Same date rule as for coins; a saved date later than today leaves the cash button
            // disabled.
            TimeSpan difference = ServerTime.pCurrentTime.Date.Subtract(lastSavedTime.Date);

            if (difference.Days == 0)
            {
                mFreeCashVidCount = (int)UserData.GetData(mCashVideoRewardCount, 0);

                if (mFreeCashVidCount < CGAdManager.GetMaxRewardsAdsPerDay(VideoRewardTypes.Cash))
                {
                    isVideoCashActive = true;
                }
            }
            else if (difference.Days > 0)
            {
                isVideoCashActive = true;
            }
        }

        #endregion

        if (_FreeCoinsButton != null)
        {
            _FreeCoinsButton.isEnabled = isVideoCoinsActive;

            if (_FreeCoinsButtonShiner != null && !isVideoCoinsActive)
            {
                _FreeCoinsButtonShiner.SetActive(false);
            }
            else if (_FreeCoinsButtonShiner != null)
            {
                _FreeCoinsButtonShiner.SetActive(true);
            }
        }

        if (_FreeCashButton != null)
        {
            _FreeCashButton.isEnabled = isVideoCashActive;

            if (_FreeCashButtonShiner != null && !isVideoCashActive)
            {
                _FreeCashButtonShiner.SetActive(false);
            }
            else if (_FreeCashButtonShiner != null)
            {
                _FreeCashButtonShiner.SetActive(true);
            }
        }
    }

    public void OnRealTimeTournamentClick()
    {
        // Goes straight to the "KOTournament" state, with no delay, no loading panel and no
        // connectivity check.
        StartCoroutine(ShowTransition(0f, "KOTournament"));
    }
}
