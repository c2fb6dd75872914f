/*
 * Drives the screen that opens a reward bag one tap at a time and then lays every reward out in a
 * grid. UpdateRewardsListForBag must run first: it stores the rewards, grants them to the player
 * and records the bag id. ShowBagScreen then loads the 3D bag asynchronously, and On3DBagLoaded
 * shows the panel. Each tap reveals one reward template. mTapCount counts revealed rewards, and
 * the static mAcceptTaps flag blocks taps while an animation is running. After the last reward,
 * the templates move into _Grid, a final click plays the exit animations, and OnBagHidden tears
 * the screen down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SelneRa.Gameplay.Achievements;
using SelneRa.SoccerHeroes.Bag.Sale;
using SelneRa.SoccerHeroes.Gameplay.Bag;
using SelneRa.SoccerHeroes.Gameplay.Cards;
using static SelneRa.SoccerHeroes.XML.Bag.Rewards;
using UnityEngine;

namespace SelneRa.SoccerHeroes.UI.Bag
{
    /// <summary>
    /// Singleton panel. mTapCount runs from 0 to mRewards.Count + 1: values below Count mean
    /// rewards are still hidden, Count means every reward is shown but not yet gathered, and Count
    /// + 1 means the grid is up and the next click closes the bag.
    /// </summary>
    public class UiRewardsBagScreen : GuiSingleton<UiRewardsBagScreen>
    {
        public string _FirstClickAnim = "FirstClick";
        public string _FollowThroughClickAnim = "OtherClick";
        public string _3DBagPrefabPath = "bag.unity3d/Pf-Bag";
        /// <summary>
        /// Bag ids listed here get their own bag textures; On3DBagLoaded passes the result of
        /// Contains to both ShowBag and SetBagTexture.
        /// </summary>
        public List<string> _SlotBags = new List<string>
    {
      "Common",
      "Rare",
      "Premium"
    };
        public UILabel _RemainingRewardsCount;
        public UIBagRewardItem _RewardItem;
        public UIGrid _Grid;
        public Anim3D _GridAnimation;
        /// <summary>
        /// ShowItem looks up an entry by reward type here, so every reward type the bag can hold
        /// needs a matching entry.
        /// </summary>
        public List<RewardItemsSizeInfo> _RewardItemsSizeInfo;
        public Anim3D _BagClickEventsHandler;
        public Anim3D _TapOnBagAnim;
        public Transform _BagMarker;
        public Transform _BagMarkerIphoneX;
        /// <summary>
        /// Music volume used while the screen is open; OnBagHidden sets it back to 0 unless music
        /// was already muted.
        /// </summary>
        [Range(-20, 0)] public float _MusicVolume;
        public static Action<string> OnOpenBagPanelShown;
        public static Action<string> OnOpenBagPanelClosed;
        /// <summary>
        /// Number of rewards whose reveal animation has finished, plus one once the grid show
        /// animation completes.
        /// </summary>
        private int mTapCount;
        /// <summary>
        /// Starts empty, so taps before UpdateRewardsListForBag runs find nothing to reveal.
        /// </summary>
        private List<BagManager.Reward> mRewards = new List<BagManager.Reward>();
        private string mCurrentBag = string.Empty;
        private List<UIBagRewardItem> mTemplateRewards = new List<UIBagRewardItem>();
        private UiBagBehaviour m3DBag;
        private bool mWasMuted;
        /// <summary>
        /// Static, so the flag is shared across instances and survives from one screen to the next;
        /// Start resets it.
        /// </summary>
        private static bool mAcceptTaps = true;

        /// <summary>
        /// Lets outside code re-enable or block taps, for example after a tutorial interrupts the
        /// sequence.
        /// </summary>
        public static bool pAcceptTaps
        {
            set { mAcceptTaps = value; }
        }

        private void Start()
        {
            // Resets the flag because a previous screen may have left it false.
            mAcceptTaps = true;
            if (_GridAnimation != null)
                _GridAnimation.gameObject.SetActive(false);
        }

        /// <summary>
        /// Final-click handler. HandleOnBagTap does nothing once mTapCount exceeds the reward
        /// count, so the check below only passes after HandleOnShowGrid has raised mTapCount to
        /// Count + 1 and reopened taps.
        /// </summary>
        public void OnClicking()
        {
            HandleOnBagTap(null);
            // Turning the flag off here makes the exit sequence run only once, even if several
            // clicks arrive.
            if (mTapCount > mRewards.Count && mAcceptTaps)
            {
                mAcceptTaps = false;
                OnLastClick();
            }
        }

        /// <summary>
        /// Resource callback for the bag prefab. On success it sets up the bag, wires its hide and
        /// animation callbacks, and reveals the panel; on either outcome it hides the loading
        /// cursor.
        /// </summary>
        private void On3DBagLoaded(ResourceEvent inEvent, string inUrl, object inObject, object inData)
        {
            if (inEvent == ResourceEvent.COMPLETE)
            {
                m3DBag = Utilities.Instantiate<UiBagBehaviour>(inObject, "Pf-Bag", null);
                bool hasSpecialBagTextures = _SlotBags.Contains(mCurrentBag);
                m3DBag.ShowBag(hasSpecialBagTextures);
                // Assigning OnHide (rather than adding to it) replaces any earlier handler;
                // OnBagAnimationDone starts the first reveal after the opening bag animation.
                m3DBag.OnHide = OnBagHidden;
                m3DBag.OnBagAnimationDone += UpdateRewardOnClick;
                m3DBag.SetBagTexture(mCurrentBag, hasSpecialBagTextures);
                // Positioning happens before Show so the bag appears already at its marker.
                Place3DBagOnMarker();
                Show(true);
                if (OnOpenBagPanelShown != null)
                    OnOpenBagPanelShown(mCurrentBag);

                UiLoadingCursor.Show(false);

            }
            else if (inEvent == ResourceEvent.ERROR)
            {
                CGDebug.LogError(string.Concat("Failed to load 3d bag for path ", inUrl));
                UiLoadingCursor.Show(false);
            }
        }

        /// <summary>
        /// Runs when the 3D bag reports it is hidden. It hides the bag object, schedules the panel
        /// and bag for destruction once the panel has finished hiding, and restores music.
        /// </summary>
        private void OnBagHidden()
        {
            if (m3DBag != null)
            {
                m3DBag.gameObject.SetActive(false);
            }

            // code to remove the 2d and 3d objects when Bag Screen is closed.
            OnDidHide += panel =>
            {
                // The bag is destroyed here together with the panel; it was only deactivated above
                // so it would not be visible during the hide.
                Destroy(gameObject);
                Destroy(m3DBag.gameObject);
                if (OnOpenBagPanelClosed != null)
                    OnOpenBagPanelClosed(mCurrentBag);
            };

            // mWasMuted was captured in ShowBagScreen, so volume is only touched when it was
            // changed there.
            if (!mWasMuted)
                AudioController.MusicVolume = 0f;

            // The panel hides itself only when no sale offer is shown for this bag or a shop panel
            // already exists; otherwise control passes to SaleBagManager.
            if (!SaleBagManager.CanShow(mCurrentBag) || GuiSingleton<UiShop>.HasInstance())
            {
                Hide(true);

            }
            else
            {
                SaleBagManager.HandleOnBagClosed(mCurrentBag);
            }
        }

        /// <summary>
        /// Subscribed once per bag load; it reveals the first reward after the opening bag
        /// animation and then unsubscribes, so later bag animations do not reveal rewards.
        /// </summary>
        private void UpdateRewardOnClick()
        {
            if (mTapCount < mRewards.Count)
            {
                UpdateReward(mRewards[mTapCount]);
                m3DBag.OnBagAnimationDone -= UpdateRewardOnClick;
            }
        }

        public void HandleOnBagClick(GameObject go)
        {
        }

        private void UpdateReward(BagManager.Reward inReward)
        {
            ShowRewardItem(inReward);
        }

        /// <summary>
        /// The first reward is created directly. For later rewards, the banner of the newest
        /// template is played out instead, and its "OtherClickOut" end event reaches
        /// OnTemplateAnimOut or OnBallTemplateAnimOut, which creates the next template.
        /// </summary>
        private void ShowRewardItem(BagManager.Reward inReward)
        {
            if (mTemplateRewards.Count > 0)
            {
                if (mTemplateRewards[mTemplateRewards.Count - 1] is UiBagConsumableItem)
                {
                    UiBagConsumableItem lastTemplate = mTemplateRewards[mTemplateRewards.Count - 1] as UiBagConsumableItem;
                    if (lastTemplate != null)
                    {
                        lastTemplate._BannerAnim.Play("Go");
                    }
                }
                else
                {
                    UiBagBallsRewardItem lastTemplate = mTemplateRewards[mTemplateRewards.Count - 1] as UiBagBallsRewardItem;
                    if (lastTemplate != null)
                    {
                        lastTemplate._BannerAnim.Play("Go");
                    }
                }
            }
            else
            {
                ShowItem(inReward);
            }
        }

        /// <summary>
        /// Clones either the consumable or the ball-card template beside its prefab, fills it,
        /// plays the first-click animation and appends it to mTemplateRewards, which keeps reveal
        /// order.
        /// </summary>
        private void ShowItem(BagManager.Reward inReward)
        {
            GameObject newTemplate = null;
            UIBagRewardItem instantiatedTemplate = null;
            AudioController.PlaySFX("Bag_First_Tap");
            // Every reward type other than BallCard uses the consumable template.
            if (inReward.Type != Item.Type.BallCard)
            {
                newTemplate = NGUITools.AddChild(_RewardItem._ConsumableItems.transform.parent.gameObject,
                                                 _RewardItem._ConsumableItems.gameObject);
                var cardTemplate = newTemplate.GetComponent<UiBagConsumableItem>();
                instantiatedTemplate = cardTemplate;
                if (_RewardItem != null)
                {
                    _RewardItem.UpdateConsumableRewardItem(inReward,
                                                  _RewardItemsSizeInfo.Find(p => p._Type == inReward.Type)._SizeInfo,
                                                  cardTemplate);
                }
                newTemplate.SetActive(true);
                cardTemplate._TemplateAnim.Play(_FirstClickAnim);
                // The listener raises mTapCount, reopens taps and refreshes the remaining count
                // once the first-click animation ends.
                cardTemplate._TemplateAnim._OnAnimationDone.AddListener(OnTemplateInAnimDone);
            }
            else
            {
                newTemplate = NGUITools.AddChild(_RewardItem._BallRewardItems.transform.parent.gameObject,
                                                 _RewardItem._BallRewardItems.gameObject);
                var ballCardTemplate = newTemplate.GetComponent<UiBagBallsRewardItem>();
                instantiatedTemplate = ballCardTemplate;
                if (_RewardItem != null)
                {
                    // Collects every reward with this ball's ID so that a ball awarded more than
                    // once can show an extra quantity on its first template.
                    List<BagManager.Reward> specificBallRewards = mRewards.FindAll(p => p.ID == inReward.ID);
                    int quantityToSend = specificBallRewards.Count - 1;
                    int templatesOfSameId;
                    int quantity = 0;
                    // Clamps the extra count at zero. Example: three entries with ID 7 give
                    // quantityToSend 2. The first ID 7 template receives the Quantity of another
                    // ID 7 entry; later ones find an existing template and receive 0.
                    quantityToSend = ((quantityToSend > 0) ? quantityToSend : 0);
                    if (quantityToSend > 0)
                    {
                        templatesOfSameId = mTemplateRewards.FindAll(p => p is UiBagBallsRewardItem && (p as UiBagBallsRewardItem)._CurrentReward.ID == inReward.ID).Count;
                        if (templatesOfSameId == 0)
                        {
                            // Find picks the first matching entry that is not this reward object.
                            quantity = specificBallRewards.Find(p => p != inReward).Quantity;
                        }
                    }
                    _RewardItem.UpdateBallCardRewardItem(inReward,
                                                  _RewardItemsSizeInfo.Find(p => p._Type == inReward.Type)._SizeInfo,
                                                  ballCardTemplate, 
                                                  quantity);
                }
                newTemplate.SetActive(true);
                ballCardTemplate._TemplateAnim.Play(_FirstClickAnim);
                // For ball cards this listener raises mTapCount and refreshes the remaining count
                // but leaves mAcceptTaps unchanged.
                ballCardTemplate._TemplateAnim._OnAnimationDone.AddListener((inAnim, inName) =>
                {
                    if (inName == _FirstClickAnim)
                    {
                        mTapCount++;
                        HandleOnRemainingItemsAnimDone(null, string.Empty);
                    }
                });
            }
            // mTemplateRewards keeps one template per revealed reward in reveal order; later steps
            // read its last element as the current card.
            mTemplateRewards.Add(instantiatedTemplate);
        }

        /// <summary>
        /// Animation callback for consumable templates: the next reward appears only after the
        /// previous one has played "OtherClickOut", and only while rewards remain.
        /// </summary>
        public void OnTemplateAnimOut(Anim3D inAnim, string inName)
        {
            if (inName == "OtherClickOut" && mTapCount < mRewards.Count)
            {
                ShowItem(mRewards[mTapCount]);
            }
        }

        /// <summary>
        /// Ball variant of OnTemplateAnimOut. It first clears the unlocked status of the newest
        /// template, which the cast assumes is a ball item.
        /// </summary>
        public void OnBallTemplateAnimOut(Anim3D inAnim, string inName)
        {
            if (inName == "OtherClickOut")
            {
                (mTemplateRewards[mTemplateRewards.Count - 1] as UiBagBallsRewardItem).SetUnlockedItemStatus(false);
                if (mTapCount < mRewards.Count)
                    ShowItem(mRewards[mTapCount]);
            }
        }

        /// <summary>
        /// Consumable completion handler wired in ShowItem. It ignores other animation names so
        /// that later animations on the same template do not count again.
        /// </summary>
        void OnTemplateInAnimDone(Anim3D inAnim, string inName)
        {
            if (inName == _FirstClickAnim)
            {
                mTapCount++;
                mAcceptTaps = true;
                HandleOnRemainingItemsAnimDone(null, string.Empty);
            }
        }

        /// <summary>
        /// Plays out the newest template once every reward is revealed; its "OtherClickOut" event
        /// starts the grid layout. It requires at least one template.
        /// </summary>
        private void HideLastTemplate()
        {
            if (mTemplateRewards[mTemplateRewards.Count - 1] is UiBagConsumableItem)
            {
                UiBagConsumableItem lastTemplate = mTemplateRewards[mTemplateRewards.Count - 1] as UiBagConsumableItem;
                lastTemplate._BannerAnim.Play("Go");
                lastTemplate._TemplateAnim._OnAnimationDone.AddListener((inAnim, inName) =>
                {
                    if (inName == "OtherClickOut")
                    {
                        OnLastTemplateAnimOut();
                    }
                });
            }
            else
            {
                UiBagBallsRewardItem lastTemplate = mTemplateRewards[mTemplateRewards.Count - 1] as UiBagBallsRewardItem;
                lastTemplate._BannerAnim.Play("Go");
                lastTemplate._TemplateAnim._OnAnimationDone.AddListener((inAnim, inName) =>
                {
                    if (inName == "OtherClickOut")
                    {
                        OnLastTemplateAnimOut();
                    }
                });
            }
        }

        /// <summary>
        /// Sends the all-collected funnel event, merges duplicate ball cards, moves every template
        /// into _Grid and starts the grid show sequence.
        /// </summary>
        private void OnLastTemplateAnimOut()
        {
            CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel,
                                               CGAnalyticEventsData.pInstance._BagAllItemsCollected);

            UiBagBallsRewardItem duplicate_item = null;
            // Duplicate detection compares each ball item only with the previous distinct ball ID.
            // Only runs of the same ID in a row are merged into their first item, which then shows
            // owned/required progress, e.g. 6 owned of 10 required gives 0.6 and "6/10".
            mTemplateRewards.ForEach(p =>
            {
                if (p is UiBagBallsRewardItem)
                {
                    UiBagBallsRewardItem item = p as UiBagBallsRewardItem;
                    if (duplicate_item == null || duplicate_item._CurrentReward.ID != item._CurrentReward.ID)
                    {
                        duplicate_item = item;
                    }
                    else
                    {
                        int requiredQty = CardManager.GetRequiredQuantityForItem(duplicate_item._CurrentReward.ID);
                        int ownedQty = CardManager.GetOwnedForItem(duplicate_item._CurrentReward.ID);
                        duplicate_item._ProgressBar.Value = ((float)ownedQty / (float)requiredQty);
                        duplicate_item._ItemStatus.text = ownedQty.ToString() + "/" + requiredQty.ToString();
                        // Later duplicates are deactivated but stay children of the grid, so they
                        // still count in childCount below.
                        item.gameObject.SetActive(false);
                    }
                    item._UseNowButton.gameObject.SetActive(false);
                }
                else
                {
                    UiBagConsumableItem item = p as UiBagConsumableItem;
                    item._UseNowButton.gameObject.SetActive(false);
                }
                // Zeroing the local position lets Reposition lay the items out from the grid
                // origin.
                p.transform.parent = _Grid.transform;
                p.transform.localPosition = Vector3.zero;
            });
            // childCount includes every child of the grid, inactive duplicates included.
            int childCount = _Grid.transform.childCount;
            // When the count is one more than a multiple of three, the row width becomes half the
            // count: 4 children give 2 per line, 7 give 3, 10 give 5. Every other count uses 3 per
            // line.
            if (childCount > 1 && (childCount - 1) % 3 == 0)
            {
                _Grid.maxPerLine = childCount / 2;
            }
            else
            {
                _Grid.maxPerLine = 3;
            }

            _GridAnimation.gameObject.SetActive(true);
            _Grid.Reposition();
            // Once the grid is laid out, each template switches from reveal mode to table mode,
            // the cheers and voice line play, and the grid show animation starts.
            _Grid.onReposition += delegate
            {
                for (int i = 0; i < mTemplateRewards.Count; i++)
                {
                    if (mTemplateRewards[i] is UiBagConsumableItem)
                    {
                        UiBagConsumableItem gridItem = mTemplateRewards[i] as UiBagConsumableItem;
                        gridItem._BannerAnim.gameObject.SetActive(false);
                        gridItem._TemplateAnim.Play("TableShow");
                    }
                    else
                    {
                        UiBagBallsRewardItem gridItem = mTemplateRewards[i] as UiBagBallsRewardItem;
                        gridItem._BannerAnim.gameObject.SetActive(false);
                        gridItem.ShowPostUnlockEffects();
                        gridItem._ItemUnlocked.gameObject.SetActive(false);
                        gridItem._TemplateAnim.Play("TableShow");
                    }
                }

                AudioController.PlaySFX("Bag_Tap_Additional");
                // Any bag id other than "Common" or "Rare" uses the third cheer.
                if (mCurrentBag == "Common")
                {
                    AudioController.PlaySFX("Crowd_Cheer_3");
                }
                else if (mCurrentBag == "Rare")
                {
                    AudioController.PlaySFX("Crowd_Cheer_5");
                }
                else
                {
                    AudioController.PlaySFX("Crowd_Cheer_4");
                }
                AudioController.PlayVO(new[]
                  {
                    "VO_Fantastic_7", "VO_Beautiful_7", "VO_Impressive_1"
                  });
                _GridAnimation.Play("Show");
                _GridAnimation._OnAnimationDone.AddListener(HandleOnShowGrid);
            };
        }

        /// <summary>
        /// Handles the end of any grid animation. It moves mTapCount past the reward count so
        /// OnClicking can close the screen, reopens taps and removes itself so it runs only once.
        /// </summary>
        private void HandleOnShowGrid(Anim3D inAnim, string inName)
        {
            mTapCount++;
            mAcceptTaps = true;
            // Force update for post items unlocking since the unlock status is set to false when list is rearranged
            for (int i = 0; i < mTemplateRewards.Count; i++)
            {
                if (mTemplateRewards[i] is UiBagConsumableItem)
                {
                    UiBagConsumableItem gridItem = mTemplateRewards[i] as UiBagConsumableItem;
                    gridItem.PostUpdateUseNowButtonStatus();
                }
                else
                {
                    UiBagBallsRewardItem gridItem = mTemplateRewards[i] as UiBagBallsRewardItem;
                    gridItem.PostUpdateUseNowButtonStatus();
                }
            }
            _GridAnimation._OnAnimationDone.RemoveListener(HandleOnShowGrid);
        }

        /// <summary>
        /// Exit sequence: plays "Go" on every template and the grid, and sends the bag to its out
        /// state, which leads to OnBagHidden through the bag's OnHide.
        /// </summary>
        private void OnLastClick()
        {
            for (int i = 0; i < mTemplateRewards.Count; i++)
            {
                if (mTemplateRewards[i] is UiBagConsumableItem)
                {
                    UiBagConsumableItem gridItem = mTemplateRewards[i] as UiBagConsumableItem;
                    gridItem._BannerAnim.gameObject.SetActive(false);
                    gridItem._TemplateAnim.Play("Go");
                }
                else
                {
                    UiBagBallsRewardItem gridItem = mTemplateRewards[i] as UiBagBallsRewardItem;
                    gridItem._BannerAnim.gameObject.SetActive(false);
                    gridItem.SetUnlockedItemStatus(false);
                    gridItem._TemplateAnim.Play("Go");
                }
            }
            _GridAnimation.Play("Go");
            m3DBag.SetAnimatorState(m3DBag._Out);
        }

        /// <summary>
        /// Picks the marker for the device. If that marker is missing, the bag stays where it was
        /// instantiated.
        /// </summary>
        private void Place3DBagOnMarker()
        {
            if (!MobileUtilities.IsIPhoneX())
            {
                if (_BagMarker != null && m3DBag != null)
                {
                    m3DBag.transform.position = _BagMarker.position;
                    m3DBag.transform.rotation = _BagMarker.rotation;
                }
            }
            else if (MobileUtilities.IsIPhoneX() && _BagMarkerIphoneX != null && m3DBag != null)
            {
                m3DBag.transform.position = _BagMarkerIphoneX.position;
                m3DBag.transform.rotation = _BagMarkerIphoneX.rotation;
            }
        }

        /// <summary>
        /// Entry point after the rewards are set. It records the mute state for OnBagHidden, lowers
        /// the music and starts the asynchronous prefab load.
        /// </summary>
        public void ShowBagScreen()
        {
            mWasMuted = AudioController.MusicMuted;
            if (!mWasMuted)
                AudioController.MusicVolume = _MusicVolume;

            ResourceManager.Load(_3DBagPrefabPath, On3DBagLoaded);
        }

        /// <summary>
        /// Grants the rewards immediately, before any animation, and updates counters and
        /// analytics. mCurrentBag is set even when the list is empty or null, in which case only
        /// the error is logged.
        /// </summary>
        public void UpdateRewardsListForBag(List<BagManager.Reward> rewards, string inBagId)
        {
            if (rewards != null && rewards.Count > 0)
            {
                // Order is shuffled only once the tutorial is done or the player has more than one
                // match; otherwise rewards are shown in the order given.
                if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialPickBall") || UserData.pInstance.GetPlayersTotalMatches() > 1)
                {
                    Utilities.ShuffleList<BagManager.Reward>(rewards);
                }
                mRewards = rewards;
                BagManager.AwardPlayersReward(rewards);
                CGAchievementManager.SetAchievement(AchievementType.CollectBags, 1);
				_RemainingRewardsCount.text = mRewards.Count.ToString();
                // The &= keeps each flag true only if it was true and this bag holds no reward of
                // that type.
                UiBottomBar.pVisitedBallStore &= (rewards.Find(p => p.Type == Item.Type.BallCard) == null);
                UiBottomBar.pVisitedLockerRoom &= (rewards.Find(p => p.Type == Item.Type.AvatarItem) == null);
                UiShop.RefreshBallsCount();
                UiBottomBar.RefreshItemsHistoryCount();
                // Only the "Free" bag reports cash earned, and only when a cash reward with
                // positive quantity is present.
                if(inBagId == "Free")
                {
                    var reward = rewards.Find(p => p.Type == Item.Type.Cash);
                    if((reward != null) && reward.Quantity > 0)
                    {
                        RecordEvent(reward.Quantity);
                    }
                }
            }
            else
            {
                CGDebug.LogError("[UIOpenBagPanel] -> Failed to update rewards list because its null or no rewards present");
            }
            mCurrentBag = inBagId;
        }

        /// <summary>
        /// Sends the free-cash analytics event with the location and the cash amount.
        /// </summary>
        public void RecordEvent(int inCash)
        {
            Dictionary<string, object> extra = new Dictionary<string, object>();
            extra = new Dictionary<string, object>();
            extra.Add("location", "free_bag");
            extra.Add("amount", inCash);
            CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._FreeCashEarnedEvent, extra);
        }

        /// <summary>
        /// Main tap handler. Each tap below the reward count locks taps and reveals the next
        /// reward; the tap at exactly the count starts gathering the templates into the grid.
        /// </summary>
        public void HandleOnBagTap(GameObject go)
        {
            if (!mAcceptTaps)
                return;
            if (mRewards != null)
            {
                if (mTapCount < mRewards.Count)
                {
                    StartCoroutine(StartCashWonTut(0.7f));
                    mAcceptTaps = false;
                    // The first tap only starts the bag opening; the reward appears later through
                    // UpdateRewardOnClick. Later taps reveal the reward straight away.
                    if (mTapCount == 0)
                    {
                        _TapOnBagAnim.Play("Off");
                        _BagClickEventsHandler.Play(_FirstClickAnim);
                        m3DBag.SetAnimatorState(m3DBag._FirstClick);
                    }
                    else
                    {
                        _BagClickEventsHandler.Play(_FollowThroughClickAnim);
                        m3DBag.SetAnimatorState(m3DBag._ClickFollowThrough);
                        UpdateReward(mRewards[mTapCount]);
                    }
                    string eventName = CGAnalyticEventsData.pInstance._BagItemCollected;
                    // Event names: the first tap sends the ball-collect event; tap n (n ≥ 2) fills
                    // "{x}" with n, so mTapCount 1 sends the name with "2".
                    if (mTapCount > 0)
                    {
                        eventName = eventName.Replace("{x}", (mTapCount + 1).ToString());
                    }
                    else if (mTapCount == 0)
                    {
                        eventName = CGAnalyticEventsData.pInstance._BagBallCollect;
                    }
                    CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, eventName);
                }
                else if (mTapCount == mRewards.Count)
                {
                    // Locks taps until HandleOnShowGrid reopens them, and hides the
                    // remaining-count label.
                    mAcceptTaps = false;
                    HideLastTemplate();
                    _RemainingRewardsCount.transform.parent.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Shows how many rewards are still hidden, e.g. 5 rewards after 2 reveals shows 3.
        /// </summary>
        public void HandleOnRemainingItemsAnimDone(Anim3D inAnim3D, string inAnim)
        {
            if (_RemainingRewardsCount != null && mRewards != null)
            {
                int remainingRewardsCount = mRewards.Count - mTapCount;
                _RemainingRewardsCount.text = remainingRewardsCount.ToString();
            }
        }

        /// <summary>
        /// After the delay it checks the reward at the current mTapCount and starts the cash
        /// tutorial once if that reward is cash.
        /// </summary>
        IEnumerator StartCashWonTut(float delay)
        {
            yield return new WaitForSeconds(delay);
            if (!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialCashWon") && mRewards[mTapCount].Type == Item.Type.Cash)
            {
                Singleton<TutorialManager>.Instance.StartTutorial("TutorialCashWon", false, null, string.Empty, null);
            }
        }
    }
}
