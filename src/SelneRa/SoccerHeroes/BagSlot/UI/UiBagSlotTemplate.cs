/*
 * Drives one bag slot tile: empty, locked, cooling down or ready to open. UpdateTemplate picks
 * which content group is visible from the slot's state and keeps the slot. Update then ticks the
 * cooldown label every frame and, about every 0.7 seconds, recalculates the speed-up cost, which
 * drops each hour. Clicking the tile opens the slot popup, or, when the bag is ready, opens the
 * bag, removes it from the slots and resets the tile to empty. The nested content classes each own
 * one child group of the tile.
 */
using System;
using System.Collections;
using SelneRa.SoccerHeroes.Gameplay.BagSlot;
using SelneRa.SoccerHeroes.UI;
using SelneRa.SoccerHeroes.UI.Bag;
using UnityEngine;

namespace SelneRa.SoccerHeroes.BagSlot.UI
{
    public class UiBagSlotTemplate : MonoBehaviour
    {
        /// <summary>
        /// Per-slot step of the tooltip animation delay; slot index 3 waits 0.75 seconds.
        /// </summary>
        const float ToolTipAnimDelay = 0.25f;

        //UI
        public GameObject _ActiveGroup;
        public GameObject _EmptyGroup;
        public UITexture _BagTexture;
        public UILabel _SlotHeader;
        public Anim3D _ActiveGroupAnim;
        public Anim3D _BagLoopAnim;
        public Anim3D _BaseBGLoopAnim;

        [Serializable]
        public class LockedContents
        {
            public GameObject _Parent;
            public Anim3D _ToolTip;

            public void SetContents(bool inActive, bool isAccesable, float toolTipAnimDelay)
            {
                _Parent.SetActive(inActive);

                // The locked tooltip shows only for an accessible locked slot, and only in the
                // "MainMenu" state or while the overflow group is visible.
                bool toolTipActive = inActive && isAccesable &&
                                     (DalvarenFSM.pInstance.current.name == "MainMenu" ||
                                      UiBagSlots.Instance._SlotsOverflowGroup.activeInHierarchy);
                _ToolTip.gameObject.SetActive(toolTipActive);

                // The tooltip animation replays only while UiBagSlots._ModesChanged is set.
                if (toolTipActive && UiBagSlots._ModesChanged)
                {
                    // Runs on UtBehaviour so the delay does not depend on this serializable class,
                    // which is not a component.
                    UtBehaviour.RunCoroutine(PlayToolTipAnim(toolTipAnimDelay));
                }
            }

            IEnumerator PlayToolTipAnim(float toolTipAnimDelay)
            {
                yield return new WaitForSeconds(toolTipAnimDelay);
                _ToolTip.PlayDefaultAnim();
            }
        }

        [Serializable]
        public class UnlockedContents
        {
            public GameObject _Parent;

            public void SetContents(bool inActive)
            {
                _Parent.SetActive(inActive);
            }
        }

        [Serializable]
        public class CoolDownContents
        {
            public GameObject _Parent;
            public UILabel _CoolDownTimer;
            public UILabel _Cost;

            /// <summary>
            /// The cost label is written only when the group is being shown.
            /// </summary>
            public void SetContents(bool inActive, int inCost)
            {
                _Parent.SetActive(inActive);
                if (inActive)
                {
                    SetCost(inCost);
                }
            }

            public void SetCost(int inCost)
            {
                _Cost.text = inCost.ToString();
            }

            /// <summary>
            /// Shows hours and minutes, or minutes and seconds when under an hour. 5400 s gives
            /// "01h:30m" and 90 s gives "01m:30s".
            /// </summary>
            public void SetCoolDownTimer(double inRemainingSeconds)
            {
                TimeSpan ts = TimeSpan.FromSeconds(inRemainingSeconds);
                float hours = Mathf.Floor((float) ts.Hours);
                string time = string.Format("{0:00}h:{1:00}m", hours, ts.Minutes, ts.Seconds);
                if (hours <= 0)
                {
                    time = string.Format("{0:00}m:{1:00}s", ts.Minutes, ts.Seconds);
                }

                _CoolDownTimer.text = time;
            }
        }

        public LockedContents _LockedContents;
        public UnlockedContents _UnlockedContents;
        public CoolDownContents _CoolDownContents;

        /// <summary>
        /// Slot shown last. It is compared in UpdateTemplate to detect an empty-to-filled change
        /// and is read by Update and the click handler.
        /// </summary>
        BagSlots.BagSlot mBagSlot;
        bool mShowTimer;
        /// <summary>
        /// Last elapsed whole hour for which the cost was recalculated, so each hour is applied
        /// once.
        /// </summary>
        float mCurrentElapsedHour;
        /// <summary>
        /// Countdown in seconds until the next cost-drop check.
        /// </summary>
        float mCostDropCheckDelay = 0.7f;
        /// <summary>
        /// One-based position set by UiBagSlots; it scales the tooltip animation delay.
        /// </summary>
        ushort mBagSlotIndex;

        //==========================================================================================================

        public void UpdateTemplate(BagSlots.BagSlot inBagSlot, ushort bagSlotIndex = 0)
        {
            bool isEmpty = inBagSlot.pIsEmpty;
            _ActiveGroup.SetActive(!isEmpty);
            _EmptyGroup.SetActive(isEmpty);
            // The timer runs for any slot not ready to open, and Update also skips locked slots.
            mShowTimer = !inBagSlot.pIsReadyToOpen;
            mBagSlotIndex = bagSlotIndex;
            if (!isEmpty)
            {
                bool slotIsLocked = inBagSlot.pIsLocked;
                bool slotIsReadyToOpen = inBagSlot.pIsReadyToOpen && !slotIsLocked;
                // The "FTUE" bag id is swapped for the tutorial flow's bot-reward bag, which
                // decides the texture and header.
                string bagID = inBagSlot._BagID == "FTUE" ? Singleton<SHBasicsTutorialFlowManager>.Instance._RewardBagIdvsBot : inBagSlot._BagID;
                _BagTexture.mainTexture = UIBagController.GetBagTextureFor(bagID);
                _SlotHeader.text = slotIsReadyToOpen ? Localization.Get("ready").ToUpper() : Localization.Get(bagID.ToLower());

                _UnlockedContents.SetContents(slotIsReadyToOpen);
                _CoolDownContents.SetContents(!slotIsLocked && !slotIsReadyToOpen, inBagSlot._CurrentCost);
                // Staggering the tooltip delay by index makes the tiles' tooltips animate one
                // after another.
                _LockedContents.SetContents(slotIsLocked, IsAccesable(inBagSlot), ToolTipAnimDelay * mBagSlotIndex);

                // Loop animations are stopped for any bag that is not ready.
                if (!slotIsReadyToOpen)
                {
                    _BagLoopAnim.Stop();
                    _BaseBGLoopAnim.Stop();
                }
            }

            if (!isEmpty)
            {
                // The "Hit" pop plays only when a bag appears in a slot that was empty or never
                // set; mBagSlot still holds the previous slot here because it is assigned last.
                if ((mBagSlot != null && mBagSlot.pIsEmpty) || mBagSlot == null)
                {
                    _ActiveGroupAnim.Play("Hit");
                }
            }

            mBagSlot = inBagSlot;
        }

        public void OnClickingTemplate()
        {
            // Clicks are ignored on empty tiles and while the stage selection grid is sliding out.
            if (!mBagSlot.pIsEmpty && !GuiSingleton<UiBagSlots>.Instance._StageSelectionGridAnim.IsPlaying("SlideOut"))
            {
                if (!mBagSlot.pIsReadyToOpen)
                {
                    UIBagSlotPopup.ShowPopup(mBagSlot, IsAccesable());
                }
                else
                {
                    // Ready bags are opened at zero cost.
                    UIBagController.ShowBagFor("Normal", mBagSlot._BagID, "BagSlot",
                        mBagSlot.pIsReadyToOpen ? 0 : mBagSlot._CurrentCost);
                    BagSlotsManager.RecordSlotBagtEvents(mBagSlot._BagID, "opened");
                    BagSlotsManager.RemoveBagSlot(mBagSlot);

                    // After removal the tile is reset to an empty slot right away, without waiting
                    // for a refresh.
                    UpdateTemplate(new BagSlots.BagSlot());
                    // Waits for the opened bag screen to close so the push notification permission
                    // prompt can follow.
                    UiRewardsBagScreen.OnOpenBagPanelClosed += OnBagClosed;
                }
            }
        }

        bool IsAccesable()
        {
            return !mBagSlot.pIsEmpty && (!mBagSlot.pIsLocked || mBagSlot.pIsReadyToOpen || AreAllSlotsAccessable());
        }

        /// <summary>
        /// Returns true only if the slot list is non-empty and every slot is locked or ready to
        /// open; one unlocked slot that is not ready, or an empty list, gives false.
        /// </summary>
        bool AreAllSlotsAccessable()
        {
            System.Collections.Generic.List<BagSlots.BagSlot> bagSlots =
                BagSlotsManager.GetBagSlots()._Slots;
            bool slotsAccesable = false;
            for (int i = 0; i < bagSlots.Count; i++)
            {
                if (!bagSlots[i].pIsLocked && !bagSlots[i].pIsReadyToOpen)
                {
                    slotsAccesable = false;
                    break;
                }
                else
                {
                    slotsAccesable = true;
                }
            }

            return slotsAccesable;
        }

        /// <summary>
        /// Same test as IsAccesable() but for a given slot: non-empty and either unlocked, ready,
        /// or no slot is mid-cooldown.
        /// </summary>
        bool IsAccesable(BagSlots.BagSlot slot)
        {
            return !slot.pIsEmpty && (!slot.pIsLocked || slot.pIsReadyToOpen || AreAllSlotsAccessable());
        }

        void OnBagClosed(string inBag)
        {
            // Unsubscribes first so the prompt shows once per opened bag.
            UiRewardsBagScreen.OnOpenBagPanelClosed -= OnBagClosed;
            PushNotificationPermissionPopup.ShowPushNotificationPermission();
        }

        /// <summary>
        /// Lowers the speed-up cost by _CostDropPerHour for each whole elapsed hour, floored at the
        /// cost after (total hours - 1) drops. With a 10800 s cooldown, a cost of 30 and a drop of
        /// 5, 5800 s elapsed gives hour 1 and cost 25; the floor is 30 - 2*5 = 20.
        /// </summary>
        void CheckForCostDrop()
        {
            float totalTime = mBagSlot._CoolDownSeconds;
            int dropCost = mBagSlot._CostDropPerHour;
            float remainingSec = Mathf.Floor((float) mBagSlot.pRemainingTime.TotalSeconds);
            float totalHours = totalTime/3600;
            float elapsedSeconds = totalTime - remainingSec;
            int elapsedHours = (int) Math.Truncate(elapsedSeconds/3600);

            if (remainingSec > 0 && mCurrentElapsedHour != elapsedHours)
            {
                // No drop in the first hour or once elapsed hours reach the full cooldown length.
                if (elapsedHours >= 1f && elapsedHours < totalHours)
                {
                    mCurrentElapsedHour = elapsedHours;
                    

                    int dropResult = mBagSlot._SpeedUpCost - (elapsedHours*dropCost);
                    int limit = mBagSlot._SpeedUpCost - (((int) totalHours - 1)*dropCost);

                    dropResult = dropResult < limit ? limit : dropResult;

                    // The new cost is stored in the manager and then re-read by index, so the tile
                    // holds the updated slot data.
                    BagSlotsManager.SetCostDropFor(mBagSlot, dropResult);
                    _CoolDownContents.SetCost(dropResult);
                    mBagSlot = BagSlotsManager.GetBagSlotAt(mBagSlot._Index);

                    // An open slot popup is redrawn with the new cost.
                    if (UIBagSlotPopup.HasInstance())
                    {
                        UIBagSlotPopup.ShowPopup(mBagSlot, true);
                    }
                }
            }
        }

        void Update()
        {
            if (mBagSlot != null && mShowTimer && !mBagSlot.pIsLocked)
            {
                if (!mBagSlot.pIsReadyToOpen)
                {
                    _CoolDownContents.SetCoolDownTimer(mBagSlot.pRemainingTime.TotalSeconds);
                    // The cost check runs about every 0.7 seconds instead of every frame, while
                    // the timer label updates each frame.
                    if (mCostDropCheckDelay <= 0)
                    {
                        CheckForCostDrop();
                        mCostDropCheckDelay = 0.7f;
                    }

                    mCostDropCheckDelay -= Time.deltaTime;
                }
                else
                {
                    // When the cooldown ends, the tile switches to its unlocked look once, and
                    // mShowTimer stops further ticks.
                    _CoolDownContents.SetContents(false, 0);
                    _UnlockedContents.SetContents(true);

                    //stop the timer
                    mShowTimer = false;

                    // Checks for the third bag-slot tutorial only for a slot whose cooldown equals
                    // the configured "SecondBagTimer" (default 20).
                    if (!TutorialManager.Instance.IsTutorialComplete("TutorialHighlightBagSlot3")
                        && mBagSlot._CoolDownSeconds ==
                        GameDataConfig.GetFloat("SecondBagTimer", 20f))
                    {
                        UiBagSlots.Instance.CheckForTutorials();
                    }
                }
            }
        }
    }
}
