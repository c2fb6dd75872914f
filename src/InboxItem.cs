/*
 * Shows one received gift in the inbox, cash or energy depending on GiftsPanel.pCurrentGiftType,
 * from a friend or from the host user. Init stores the request and fills in the amount, name and
 * picture. UpdateStatus, rerun on enable and once a second, swaps the accept button for a
 * countdown while a gift back to that sender is still on cooldown. Accepting credits the energy or
 * cash and, for a friend, sends a gift back through OnClickSend; when that send succeeds, the row
 * hides itself, deletes the original request on the server and reports it through _OnInboxUpdated.
 */
using System.Collections.Generic;

using SelneRa;
using SelneRa.UI;
using SelneRa.Gameplay.Achievements;
using UnityEngine;

public class InboxItem : MonoBehaviour {

    public UILabel friendName;
    public UILabel _InfoLabel;
    public UILabel _ButtonText;
    public UIProfilePicture2D friendPicture;
    public UIButton _AcceptAndReturn;
    public UISprite _GiftIcon;
    public UISprite _DisableButton;
    public GameObject _LoadingGear;
    public ParticleSystem[] _CashParticles;
    public ParticleSystem[] _EnergyParticle;
    public GiftsPanel _SendGiftsPanel;

    /// <summary>
    /// Callbacks told about this row's request when it is accepted or returned; Init adds to it and
    /// Reset clears it.
    /// </summary>
    public System.Action<GiftsData> _OnInboxUpdated;

    /// <summary>
    /// Holds at most one request, because Init clears the list before adding; every reader uses
    /// element 0.
    /// </summary>
    private List<GiftsData> mRequest = new List<GiftsData>();
    public string pFromID
    {
        get
        {
            if (mRequest.Count > 0)
            {
                return mRequest[0].SenderUUID;
            }
            return null;
        }
    }

    public List<GiftsData> pRequest
    {
        get
        {
            return mRequest;
        }
    }

    /// <summary>
    /// Server time before which this sender cannot be sent a gift. It is set only while GiftsPanel
    /// reports sending as blocked; until then it keeps the DateTime default, so IsEnabled reports
    /// true.
    /// </summary>
    private System.DateTime mTargetTime;
    private float mElapsedTime;

    public void Init(GiftsData requestData, System.Action<GiftsData> callback)
    {
        // The callback is added, not assigned, so a second Init without Reset leaves both
        // callbacks subscribed.
        _OnInboxUpdated += callback;
        mRequest.Clear();
        mRequest.Add(requestData);
        // Host gifts show host amounts, and friend gifts show config strings defaulting to "200"
        // cash or "1" energy. Only the energy branch sets the icon, so a cash gift keeps whatever
        // sprite the row already has.
        if (GiftsPanel.pCurrentGiftType == "CASH")
        {
            if (requestData.SenderUUID == HostSystem.GetHostUserID())
                _InfoLabel.text = HostSystem.GetHostCashGift().ToString();
            else
                _InfoLabel.text = GameDataConfig.GetString("CashGiftCount", "200");
        }
        else
        {
            _GiftIcon.spriteName = "EnergyIcon";
            if (requestData.SenderUUID == HostSystem.GetHostUserID())
                _InfoLabel.text = HostSystem.GetHostEnergyGift().ToString();
            else
                _InfoLabel.text = GameDataConfig.GetString("EnergyGiftCount", "1");
        }

        UpdateStatus();

        friendName.text = requestData.SenderName;

        if (_LoadingGear != null)
        {
            _LoadingGear.SetActive(true);
        }

        // A friend's picture loads by user ID, and OnPicLoaded hides the gear later. The host's
        // icon is set directly, so the gear is hidden at once.
        if (requestData.SenderUUID != HostSystem.GetHostUserID())
        {
            friendPicture.OnPicLoaded += OnFriendPicLoaded;
            friendPicture.UserID = requestData.SenderUUID;
        }
        else
        {
            friendPicture.SetTexture(HostSystem.GetHostIcon(requestData.SenderName));
            OnFriendPicLoaded();
        }
    }

    private void OnFriendPicLoaded()
    {
        if (_LoadingGear != null)
        {
            _LoadingGear.SetActive(false);
        }
    }

	private void OnClickSend()
    {
        // Gifts from the host are never returned, and this check runs before mRequest[0] is read
        // to build the receiver list.
        if (mRequest != null && mRequest.Count > 0)
        {
            if (mRequest[0].SenderUUID == HostSystem.GetHostUserID())
            {
                return;
            }
        }
        GiftsData giftData = new GiftsData();
        giftData.ID = System.Guid.NewGuid().ToString();
        giftData.Receivers = new List<string> { mRequest[0].SenderUUID };
        giftData.SenderUUID = Utilities.GetUUID();
        giftData.SenderName = UserData.GetName();
        giftData.Data = GiftsPanel.pCurrentGiftType;
        giftData.RequestType = GiftsData.GiftRequestType.Sent;
        // Same cooldown rule as the send menu: server time plus GiftCashWaitTime or
        // GiftEnergyWaitTime minutes, with a default of 1440.
        giftData.Time = SelneRa.ServerTime.pCurrentTime.AddMinutes(SelneRa.GameDataConfig.GetInt(GiftsPanel.pCurrentGiftType == "CASH" ? "GiftCashWaitTime" : "GiftEnergyWaitTime", 1440));
        WSGiftingSystem.SendGiftRequest(OnSendGift, giftData.ToJson(), giftData);
        if (GiftsPanel.pCurrentGiftType == "CASH")
            CGGooglePlayAchievementManager.Instance.IncrementAchievement(GooglePlayAchievements.EmpireOfCashSentGifts, 1);
        else if(GiftsPanel.pCurrentGiftType == "ENERGY")
            CGGooglePlayAchievementManager.Instance.IncrementAchievement(GooglePlayAchievements.LordOfTheFieldSendEnergyGift, 1);
        CGAchievementManager.SetAchievement(AchievementType.SendGifts, 1);
    }

    private void OnSendGift(SelneRa.WebServiceEvent inEvent, string inData, object inUserData)
    {
        if (inEvent == SelneRa.WebServiceEvent.COMPLETE)
        {
            if (Utilities.Equals(inData, "true"))
            {
                // On a "true" answer, the row hides, the original request is deleted by its ID,
                // listeners are told, and the gift goes into history. The delete result is only
                // logged.
                gameObject.SetActive(false);
                WSGiftingSystem.DeleteGiftRequests(OnGiftDeleted, Utilities.Jsonify(mRequest[0].ID), null);
                if (_OnInboxUpdated != null)
                {
                    _OnInboxUpdated(mRequest[0]);
                }
                NotificationPanel.ShowUI(Localization.Get("sent_" + GiftsPanel.pCurrentGiftType));
                GiftsPanel.AddToHistory(inUserData as GiftsData);
            }
            else
            {
                NotificationPanel.ShowUI(Localization.Get("send_failed" + GiftsPanel.pCurrentGiftType));
            }
            
        }
    }

    private void OnGiftDeleted(SelneRa.WebServiceEvent inEvent, string inData, object inUserData)
    {
        SelneRa.CGDebug.Log("OnGiftDeleted : " + inEvent + " : " + inData, SelneRa.CGDebug.Mask.Gameplay, SelneRa.CGDebug.Priority.Low);
    }

    private void HandleInboxSentAnimDone(Anim3D inAnim, string inName)
    {
        // Particles play only when the default animation ends, and the listener is removed at that
        // point, so each PlaySentAnim gives one burst for the current gift type.
        if (inName == inAnim._DefaultAnim && GiftsPanel.pCurrentGiftType == "CASH")
        {
            _SendGiftsPanel._GiftsInbox.PlayGiftParticles(_CashParticles);
            inAnim._OnAnimationDone.RemoveListener(HandleInboxSentAnimDone);
        }
        else if (inName == inAnim._DefaultAnim && GiftsPanel.pCurrentGiftType == "ENERGY")
        {
            _SendGiftsPanel._GiftsInbox.PlayGiftParticles(_EnergyParticle);
            inAnim._OnAnimationDone.RemoveListener(HandleInboxSentAnimDone);
        }
    }

    public void OnClickAcceptAndReturn()
    {
		bool sendGiftReturn = false;
        if (GiftsPanel.pCurrentGiftType == "ENERGY")
        {
			// With full energy the player only sees a popup; nothing is credited and no gift is
			// returned.
			if (EnergyManager.GetInstance().pHasFullEnergy)
			{
                Singleton<GuiManager>.Instance.Popup.ShowPanel(Localization.Get("energy_full_text"),  string.Empty, null, string.Empty, null,false, false, true,null, false, Localization.Get("energy_full_title"));
            }
			else
			{
                sendGiftReturn = true;
                // Host add full energy here
                if (mRequest != null && mRequest.Count > 0 && mRequest[0].SenderUUID == HostSystem.GetHostUserID())
                {
                    EnergyManager.GetInstance().AddEnergy(HostSystem.GetHostEnergyGift(), false, true);
                    mRequest[0].RequestType = GiftsData.GiftRequestType.None;
                    HostGiftingSystem.UpdateEnergyGiftData(mRequest[0]);
                }
                else
                {
                    EnergyManager.GetInstance().AddEnergy(GameDataConfig.GetInt("EnergyReceived", 1), false, true);
                }
			}
        }
        else if (GiftsPanel.pCurrentGiftType == "CASH")
        {
            sendGiftReturn = true;
            int cashToAdd = 0;
            // Host add full cash here
            if (mRequest != null && mRequest.Count > 0 && mRequest[0].SenderUUID == HostSystem.GetHostUserID())
            {
                cashToAdd = HostSystem.GetHostCashGift();
                mRequest[0].RequestType = GiftsData.GiftRequestType.None;
                HostGiftingSystem.UpdateCashGiftData(mRequest[0]);
            }
            else
            {
                cashToAdd = GameDataConfig.GetInt("CashGiftCount", 200);
            }

            UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency, cashToAdd);
            RecordEvent(cashToAdd);
        }
        else
        {
            Debug.LogError("IMPLEMENT ME, THIS IS NEW");
        }

        // Listeners are told before the return send starts; for a friend's gift they are told
        // again when that send succeeds. For the host, OnClickSend returns at once.
        if (sendGiftReturn)
        {
			if (_OnInboxUpdated != null)
			{
				_OnInboxUpdated(mRequest[0]);
			}
			OnClickSend();
		}
    }

    /// <summary>
    /// Sends the free-cash analytics event with location "gifting" and the credited amount.
    /// </summary>
    public void RecordEvent(int inCash)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters = new Dictionary<string, object>();
        parameters.Add("location", "gifting");
        parameters.Add("amount", inCash);

        CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._FreeCashEarnedEvent, parameters);
    }

    public void PlaySentAnim()
    {
        Anim3D anim = gameObject.GetComponent<Anim3D>();
		// The sent animation plays for cash, or for energy only while energy is not full, which
		// matches when OnClickAcceptAndReturn credits a gift.
		if ((GiftsPanel.pCurrentGiftType == "ENERGY" && !EnergyManager.GetInstance().pHasFullEnergy) || GiftsPanel.pCurrentGiftType == "CASH")
		{
            if (anim != null)
            {
                anim._OnAnimationDone.AddListener(HandleInboxSentAnimDone);
                anim.PlayDefaultAnim();
            }
        }
    }

    public void Reset()
    {
        // Drops all callbacks and the picture texture, so the row keeps nothing from its last
        // request.
        _OnInboxUpdated = null;
        if (friendPicture != null)
        {
            UITexture uiTexture = friendPicture.GetComponent<UITexture>();
            if (uiTexture != null)
            {
                uiTexture.mainTexture = null;
            }
        }
    }

    public void OnClickShowProfile()
    {
        if (pFromID != null)
        {
            // Profiles open only for friend senders, never for the host, and not at all when no
            // request is set.
            if (mRequest[0].SenderUUID != HostSystem.GetHostUserID())
            {
                UiProfile.ShowUi(pFromID);
            }
        }
    }

    private void UpdateStatus()
    {
        if (mRequest == null || mRequest.Count == 0)
        {
            return;
        }
        if (!GiftsPanel.CanSendGift(mRequest[0].SenderUUID))
        {
            mTargetTime = GiftsPanel.GetSendGiftTime(mRequest[0].SenderUUID);
        }

        // Seconds left until the cooldown ends: a target 90 s after now gives 90, so the countdown
        // shows and the disabled button replaces the accept button. Host rows always show accept.
        long remainingTime = (long)(mTargetTime - ServerTime.pCurrentTime).TotalSeconds;
        if (remainingTime > 0 && mRequest[0].SenderUUID != HostSystem.GetHostUserID())
        {
            _ButtonText.text = TimeUtilities.GetTimerString(remainingTime);
            _AcceptAndReturn.gameObject.SetActive(false);
            _DisableButton.gameObject.SetActive(true);
        }
        else
        {
            _ButtonText.text = Localization.Get("accept_And_return");
            _AcceptAndReturn.gameObject.SetActive(true);
            _DisableButton.gameObject.SetActive(false);
            // Whenever a row can be accepted, the inbox-wide disabled overlay is hidden.
            _SendGiftsPanel._GiftsInbox._SendAndRequestAllDisable.SetActive(false);
        }
    }

    private void OnEnable()
    {
        UpdateStatus();
    }

    private void Update()
    {
        // Accumulates frame time and refreshes the status once a second; the counter restarts at
        // 0, dropping any overshoot.
        mElapsedTime += Time.deltaTime;
        if(mElapsedTime >= 1f)
        {
            mElapsedTime = 0f;
            UpdateStatus();
        }
    }

    public bool IsEnabled()
    {
        // True once the cooldown has passed or was never set; 0 seconds left already counts as
        // enabled.
        return (mTargetTime - ServerTime.pCurrentTime).TotalSeconds <= 0;
    }
}
