/*
 * Shows a popup for one bag slot with its bag art, reward preview, open cost and cooldown, and
 * lets the player start the cooldown or open the bag, either free when ready or for hard currency.
 * ShowPopup either loads the panel asynchronously, and OnUiLoaded then instantiates and fills it,
 * or reuses the existing instance. Both paths subscribe OnPanelHidden, which refreshes the slot
 * list when the popup closes. Show stores the slot in mCurrentSlot, which Update, the button
 * handlers, OnPanelHidden and the tutorial callbacks all read, so Show has to run before any of
 * them. Opening a bag hides the popup, hands the bag to UIBagController, removes the slot and
 * raises OnSuccessfullPurchase, while OnShown may start one of two tutorials that finish by
 * opening a tutorial bag or pressing the activate button.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;
using SelneRa.SoccerHeroes.Gameplay.BagSlot;
using static SelneRa.SoccerHeroes.Gameplay.BagSlot.BagSlots;
using SelneRa.SoccerHeroes.Gameplay.Bag;
using SelneRa.SoccerHeroes.Gameplay.MedalSystem;
using static SelneRa.SoccerHeroes.XML.Bag.Rewards;
using SelneRa.SoccerHeroes.UI.Bag;
using static SelneRa.SoccerHeroes.XML.Bag.ProbabilityRule;
using static SelneRa.SoccerHeroes.XML.Bag.ProbabilityRule.Rule.TypeProbability;


namespace SelneRa.SoccerHeroes.BagSlot.UI
{
    public class UIBagSlotPopup : GuiSingleton<UIBagSlotPopup>
    {
        /// <summary>
        /// Maps a bag id to the tint used for both card background sprites; Show uses the first
        /// entry whose _BagID matches and falls back to black when none does.
        /// </summary>
        [System.Serializable]
        public class CardColors
        {
            public string _BagID;
            public Color _Color;
        }

        /// <summary>
        /// Static event raised after a bag is opened through either the normal open path or the
        /// tutorial path.
        /// </summary>
        public static System.Action OnSuccessfullPurchase;

        public UILabel _BagHeader;
        public UITexture _BagTexture;
        public UILabel _NumberOfItems;
        public UILabel _SlotCoolDownTimer;
        public UILabel _UptoCost;
        public UILabel _CardDescription;
        public UISprite _BallCardBGSprite;
        public UISprite _AvatarItemCardBGSprite;
        public List<CardColors> _CardColors;

        public UITable _SpecialPrizesTable;
        public List<UISprite> _SpecialPrizesSprites;

        public UILabel _ButtonTimer;
        public UILabel _TimerAfterActivation;

        public CGWidget _Cost;
        public GameObject _ReadyToOpenGo;
        public Anim3D _ReadyToOpenAnim;
        public UIButton _ActivateButton;
        public GameObject _CoolDownDescriptionContainer;

        public GameObject _ContainerOtherBagProgress;

        /// <summary>
        /// Slot currently shown, assigned by Show and read by every handler below; it stays null
        /// until the first Show.
        /// </summary>
        private Gameplay.BagSlot.BagSlots.BagSlot mCurrentSlot;

        #region intialization
        /// <summary>
        /// The slot and the flag travel to OnUiLoaded as an object[] that is unpacked by index, so
        /// their order here must match data[0] and data[1] there; isAccessable decides whether the
        /// activate button or the other-bag progress container is shown.
        /// </summary>
        public static void ShowPopup(Gameplay.BagSlot.BagSlots.BagSlot inBagSlot, bool isAccessable)
        {
            if (GuiSingleton<UIBagSlotPopup>.HasInstance() == false)
            {
                UiLoadingCursor.Show(true);
				ResourceManager.Load("uibagslotpopup.unity3d/Panel-BagSlotPopup", OnUiLoaded, ResourceManager.ResourceType.Object, new object[] { inBagSlot, isAccessable }, true, false);
            }
            else
            {
                UIBagSlotPopup popup = GuiSingleton<UIBagSlotPopup>.Instance;
                popup.Show(inBagSlot, isAccessable);
                // Removing before adding keeps exactly one OnPanelHidden subscription when the
                // popup is reopened while it is still subscribed, so one hide triggers one
                // refresh.
                popup.OnDidHide -= popup.OnPanelHidden;
                popup.OnDidHide += popup.OnPanelHidden;
            }        
        }
        #endregion

        #region update

        public override void Update()
        {
            base.Update();

            // Runs only while the countdown view is visible on an unlocked slot; once the bag is
            // ready that container is hidden, so this block stops running after the switch below.
            if (mCurrentSlot != null && _CoolDownDescriptionContainer.activeInHierarchy == true && mCurrentSlot.pIsLocked == false)
            {
                System.TimeSpan ts = System.TimeSpan.FromSeconds(mCurrentSlot.pRemainingTime.TotalSeconds);

                // Hours come from flooring TotalHours, so whole days fold into the hour count:
                // 90000 s gives 25h, and 3725 s gives "01h:02m".
                float hours = Mathf.Floor((float)ts.TotalHours);
                string timer = string.Format("{0:00}h:{1:00}m", hours, ts.Minutes, ts.Seconds);
                // Under an hour the label switches to minutes and seconds, so 125 s gives
                // "02m:05s".
                if (hours <= 0)
                {
                    timer = string.Format("{0:00}m:{1:00}s", ts.Minutes, ts.Seconds);
                }
                _TimerAfterActivation.text = timer;

                // Swaps the cost for the ready-to-open view once the countdown ends; hiding the
                // countdown container makes this a single transition rather than a per-frame
                // replay.
                if (mCurrentSlot.pIsReadyToOpen == true)
                {
                    _Cost.gameObject.SetActive(false);
                    _ReadyToOpenGo.SetActive(true);
                    _ReadyToOpenAnim.Play("Active");
                    _CoolDownDescriptionContainer.gameObject.SetActive(false);
                }
            }
        }

        #endregion

        /// <summary>
        /// Registers the cooldown with BagSlotsManager, starts the slot's own countdown, then
        /// switches the popup to its countdown view.
        /// </summary>
        public void OnActivateBagSlot()
        {
            if (mCurrentSlot != null)
            {
                BagSlotsManager.ActivateCoolDownFor(mCurrentSlot);
                mCurrentSlot.ActivateCountDown();
                UpdateOnActivate();
            }
            else {
                CGDebug.LogError("Current slot is not set to activate cool down!!");
            }
        }

        /// <summary>
        /// A ready bag opens for free and is recorded with cost 0; otherwise _CurrentCost hard
        /// currency is deducted, and if that fails the mini store opens instead and the slot is
        /// left untouched.
        /// </summary>
        public void OnOpenBagSlot()
        {
            if (mCurrentSlot != null)
            {
                if (mCurrentSlot.pIsReadyToOpen)
                {
                    ProcessShowingBagOnOpenClick();
                    BagSlotsManager.RecordSlotBagtEvents(mCurrentSlot._BagID, "opened", 0);
                }
                else if (UserData.pInstance.SubtractCurrency(CurrencyType.HardCurrency, mCurrentSlot._CurrentCost) == true)
                {
                    ProcessShowingBagOnOpenClick();
                    BagSlotsManager.RecordSlotBagtEvents(mCurrentSlot._BagID, "opened", mCurrentSlot._CurrentCost);
                }
                else
                {
                    UiMiniStore.ShowUi();
                }
            }
            else {
                CGDebug.LogError("Current slot is not set to activate cool down!!");
            }
        }

        public void OnClose()
        {
            Hide(true);
        }

        #region private methods

        /// <summary>
        /// COMPLETE creates the panel under the GUI root and shows it with the packed arguments,
        /// ERROR only logs; the loading cursor is hidden in both cases, and other events are
        /// ignored.
        /// </summary>
        private static void OnUiLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
        {
            if (inEvent == ResourceEvent.COMPLETE)
            {
                UIBagSlotPopup create = Utilities.Instantiate<UIBagSlotPopup>(inObject, "Panel-BagSlotPopup", Singleton<GuiManager>.Instance._Root.transform);
                object[] data = inUserData as object[];
                create.Show(data[0] as Gameplay.BagSlot.BagSlots.BagSlot, (bool)data[1]);
                create.OnDidHide += create.OnPanelHidden;

                UiLoadingCursor.Show(false);
            }
            else if (inEvent == ResourceEvent.ERROR)
            {
                CGDebug.LogError("Failed to load pop up at path " + inURL);
                UiLoadingCursor.Show(false);
            }
        }

        /// <summary>
        /// Unsubscribes itself so each ShowPopup call gets one refresh, then rechecks slot
        /// tutorials only while TutorialHighlightBagSlot3 is incomplete and this slot's cooldown
        /// equals the SecondBagTimer config value, which defaults to 20.
        /// </summary>
        private void OnPanelHidden(GuiPanel inPanel)
        {
            inPanel.OnDidHide -= OnPanelHidden;
            GuiSingleton<UiBagSlots>.Instance.RefreshSlots();

            if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialHighlightBagSlot3") == false &&
               this.mCurrentSlot._CoolDownSeconds == GameDataConfig.GetFloat("SecondBagTimer", 20))
            {
                GuiSingleton<UiBagSlots>.Instance.CheckForTutorials();
            }
        }

        private void Show(Gameplay.BagSlot.BagSlots.BagSlot inBagSlot, bool isAccessable)
        {
            mCurrentSlot = null;
            mCurrentSlot = inBagSlot;

            // Ready state alone decides between the cost widget and the ready-to-open view.
            bool isReadyToOpen = mCurrentSlot.pIsReadyToOpen;

            _Cost.gameObject.SetActive(!isReadyToOpen);
            _ReadyToOpenGo.SetActive(isReadyToOpen);
            if (isReadyToOpen == true)
            {
                _ReadyToOpenAnim.Play("Active");
            }

            _Cost._Label.text = inBagSlot._CurrentCost.ToString();

            bool isLocked = mCurrentSlot.pIsLocked;
            if (_SlotCoolDownTimer != null)
            {
                _SlotCoolDownTimer.gameObject.SetActive(!isLocked);
            }
            // The activate button appears only for a locked slot, one whose cooldown has not
            // started, and only when the popup was opened as accessible.
            _ActivateButton.gameObject.SetActive(isLocked && isAccessable);
            _CoolDownDescriptionContainer.SetActive(!isLocked);

            // The button timer shows the full cooldown length, not the time left: 10800 s gives
            // "03h:00m:00s" and 1800 s gives "30m:00s".
            System.TimeSpan ts = System.TimeSpan.FromSeconds(mCurrentSlot._CoolDownSeconds);

            float hours = Mathf.Floor((float)ts.TotalHours);
            string timer = string.Format("{0:00}h:{1:00}m:{2:00}s", hours, ts.Minutes, ts.Seconds);
            if (hours <= 0)
            {
                timer = string.Format("{0:00}m:{1:00}s", ts.Minutes, ts.Seconds);
            }
            _ButtonTimer.text = timer;

            _ContainerOtherBagProgress.SetActive(!isAccessable);

            // set tex and header text
            string bag_id = inBagSlot._BagID == "FTUE"? Singleton<SHBasicsTutorialFlowManager>.Instance._RewardBagIdvsBot : inBagSlot._BagID;
            // An "FTUE" slot is displayed as the tutorial flow manager's reward bag, and that
            // substituted id drives the texture, header, rewards, description, prize sprites and
            // card colour.
            _BagTexture.mainTexture = UIBagController.GetBagTextureFor(bag_id);
            _BagHeader.text = Localization.Get(bag_id.ToLower()) + " " + Localization.Get("bag");

            // ENERGY is left out of the reward preview while the player's medals are below the
            // quantity needed to unlock Career.
            string[] disabledRewards = UserData.pInstance.TotalMedals < MedalSystemManager.GetRequiredQuantityToUnlockGameMode("Career") ? new string[] { "ENERGY" } : new string[] { };
            List<BagManager.Reward> items = BagManager.GetRewardsFor("Normal", bag_id, disabledRewards);
            List<XML.Bag.ProbabilityRule.Rule.TypeProbability.ItemType> types = BagManager.GetItemTypes("Normal", bag_id);

            _NumberOfItems.text = items.Count.ToString();

            // The "up to" text puts the largest Quantity of the Cash type's probable quantities in
            // place of {x}; for quantities 50, 100 and 250 it shows 250, and without a Cash type
            // it shows the raw localized text.
            ItemType coins = types.Find((ItemType p) => {return p._Type == Item.Type.Cash;});
            if (coins != null)
            {
                _UptoCost.text = Localization.Get("get_upto").Replace("{x}", coins._QuantityProbability.Max((XML.Bag.ProbabilityRule.Rule.TypeProbability.ItemType.ProbableQuantity p) => { return p.Quantity; }).ToString());
            }
            else
            {
                _UptoCost.text = Localization.Get("get_upto");
            }

            // Premium gets its own description; every other bag gets the high-chance text naming
            // that bag.
            if ("Premium" != bag_id)
            {
                _CardDescription.text = Localization.Get("high_chance_reward").Replace("{x}", Localization.Get(bag_id.ToLower()));
            }
            else
            {
                _CardDescription.text = Localization.Get("free_premium_desc");
            }

            // Common shows the first two prize sprites, while Rare and Premium show all three; any
            // other id leaves the sprites as the previous Show set them, and the list needs at
            // least three entries.
            if (bag_id == "Common")
            {
                _SpecialPrizesSprites[0].gameObject.SetActive(true);
                _SpecialPrizesSprites[1].gameObject.SetActive(true);
                _SpecialPrizesSprites[2].gameObject.SetActive(false);
            }
            else if (bag_id == "Rare" || bag_id == "Premium")
            {
                _SpecialPrizesSprites[0].gameObject.SetActive(true);
                _SpecialPrizesSprites[1].gameObject.SetActive(true);
                _SpecialPrizesSprites[2].gameObject.SetActive(true);
            }

            _SpecialPrizesTable.enabled = true;

            CardColors c = this._CardColors.Find((CardColors p) => { return p._BagID == bag_id; });

            var color = c == null ? Color.black : c._Color;

            _BallCardBGSprite.color = color;
            _AvatarItemCardBGSprite.color = color;

            Show(true);
        }
        
        private void UpdateOnActivate()
        {
            _ActivateButton.gameObject.SetActive(false);
            _CoolDownDescriptionContainer.SetActive(true);
        }

        /// <summary>
        /// Ready bags are passed to ShowBagFor with cost 0 and others with _CurrentCost, matching
        /// what OnOpenBagSlot charged; OnBagClosed is subscribed so the push notification prompt
        /// follows the bag screen closing.
        /// </summary>
        private void ProcessShowingBagOnOpenClick()
        {
            Hide(true);

            UIBagController.ShowBagFor("Normal", mCurrentSlot._BagID, "BagSlotPopup", mCurrentSlot.pIsReadyToOpen ? 0 : mCurrentSlot._CurrentCost);
            BagSlotsManager.RemoveBagSlot(mCurrentSlot);
            GuiSingleton<UiBagSlots>.Instance.RefreshSlots();
            
            UiRewardsBagScreen.OnOpenBagPanelClosed += OnBagClosed;

            if (OnSuccessfullPurchase != null)
            {
                OnSuccessfullPurchase();
            }
        }

        /// <summary>
        /// Builds rewards from the FTUE table, then relabels each one with the tutorial flow's bag
        /// id so it displays as that bag.
        /// </summary>
        private void ProcessShowingTutorialBag()
        {
            string[] disabledRewards = UserData.pInstance.TotalMedals < MedalSystemManager.GetRequiredQuantityToUnlockGameMode("Career") ? new string[] { "ENERGY" } : new string[] { };
            List<BagManager.Reward> items = BagManager.GetRewardsFor("Normal", "FTUE", disabledRewards);

            string fake_id = Singleton<SHBasicsTutorialFlowManager>.Instance._RewardBagIdvsBot;

            items.ForEach((BagManager.Reward p) => { p.BagID = fake_id; });

            // pick up the ball reward always
            int i = items.IndexOf(items.Find((BagManager.Reward p) => { return p.Type == Item.Type.BallCard; }));

            // Moves the first BallCard reward to the front by swapping, so [Cash, BallCard,
            // Avatar] gives i = 1 and becomes [BallCard, Cash, Avatar].
            if (i != 0) // swap to first index
            {
                BagManager.Reward item = items[0];
                items[0] = items[i];
                items[i] = item;
            }

            Hide(true);

            UIBagController.LoadAndShowBagForRewards("Normal", fake_id, items);
            
            BagSlotsManager.RemoveBagSlot(mCurrentSlot);
            GuiSingleton<UiBagSlots>.Instance.RefreshSlots();
            
            if (OnSuccessfullPurchase != null)
            {
                OnSuccessfullPurchase();
            }
        }

        #endregion

        #region tut
        /// <summary>
        /// Waits 0.1 s before starting the named tutorial, so it begins shortly after the popup is
        /// shown rather than inside OnShown itself.
        /// </summary>
        IEnumerator StartTutorial(string inName)
        {
            yield return new WaitForSeconds(0.1f);
            Singleton<TutorialManager>.Instance.StartTutorial(inName);
        }

        /// <summary>
        /// Each branch unsubscribes before acting, so a tutorial finishing later cannot repeat it;
        /// other tutorial names leave the subscription in place.
        /// </summary>
        void OnTutorialFinsihed(Tutorial inTutorial)
        {
            if (inTutorial.name == "TutorialHighlightBagSlotOpenNow")
            {
                Singleton<TutorialManager>.Instance.OnTutorialFinsihed -= OnTutorialFinsihed;
                CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, CGAnalyticEventsData.pInstance._BagOpenNowTap);
                ProcessShowingTutorialBag();
                GuiSingleton<UiBagSlots>.Instance.HidePanelWithDelay(0.1f);
            }
            else if (inTutorial.name == "TutorialHighlightBagSlotActivateTimer")
            {
                Singleton<TutorialManager>.Instance.OnTutorialFinsihed -= OnTutorialFinsihed;
                // Sends OnClick to the activate button so the tutorial continues through the
                // button's normal click handling.
                this._ActivateButton.SendMessage("OnClick");
            }
        }
        #endregion
        /// <summary>
        /// Unsubscribes itself so the push notification prompt appears once for each bag opened
        /// from this popup.
        /// </summary>
        private void OnBagClosed(string inBag)
        {
            UiRewardsBagScreen.OnOpenBagPanelClosed -= OnBagClosed;
            SelneRa.SoccerHeroes.UI.PushNotificationPermissionPopup.ShowPushNotificationPermission();
        }
        protected override void OnShown()
        {
            base.OnShown();

            // this is tutorial to encorage user to open bag now
            if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialHighlightBagSlotOpenNow") == false &&
                Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialHighlightBagSlot") == true)
            {
                Tutorial t = Singleton<TutorialManager>.Instance.GetTutorial("TutorialHighlightBagSlotOpenNow");
                if (t.target == null)
                {
                    t.target = this._ReadyToOpenGo.transform.parent.GetComponent<BoxCollider>();
                }

                _ReadyToOpenGo.SetActive(true);
                _ReadyToOpenAnim.Play("Active");
                _Cost.gameObject.SetActive(false);
                this.StartCoroutine(StartTutorial("TutorialHighlightBagSlotOpenNow"));

                CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, CGAnalyticEventsData.pInstance._BagHostPopupDisplay);

                Singleton<TutorialManager>.Instance.OnTutorialFinsihed += OnTutorialFinsihed;
            }
            else
                if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialHighlightBagSlot2") == true &&
                   Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialHighlightBagSlotActivateTimer") == false &&
                   this.mCurrentSlot._CoolDownSeconds == GameDataConfig.GetFloat("SecondBagTimer", 20))
            {
                Tutorial t = Singleton<TutorialManager>.Instance.GetTutorial("TutorialHighlightBagSlotActivateTimer");
                if (t.target == null)
                {
                    t.target = this._ActivateButton.GetComponent<BoxCollider>();
                }

                this.StartCoroutine(StartTutorial("TutorialHighlightBagSlotActivateTimer"));
                Singleton<TutorialManager>.Instance.OnTutorialFinsihed += OnTutorialFinsihed;
            }
        }
    }
}
