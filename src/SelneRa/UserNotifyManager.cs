namespace SelneRa
{
    using UnityEngine;
    using System.Collections.Generic;

    /// <summary>
    /// Drives a single queue of user notifications shown one at a time on the main menu. State is
    /// static, so the queue position, the shown count and the in-progress flag are shared across
    /// instances, and mInstance holds the most recently awakened one.
    /// </summary>
    public class UserNotifyManager : MonoBehaviour
    {
        #region Inspector variables
        /// <summary>
        /// List of user notifictions which needs to be managed
        /// </summary>
        public List<UserNotify> _UserNotifyList;

        /// <summary>
        /// Delay between popups
        /// </summary>
        public float _UserNotifyDelay = 1f;
        #endregion

        #region Member variables
        /// <summary>
        /// Remaining delay before the next popup is handled.
        /// </summary>
        private static float mUserNotifyDelay;

        /// <summary>
        /// Indicates the current show index.
        /// </summary>
        private static int mCurrentIndex;

        /// <summary>
        /// Instance of UserNotifyManager class.
        /// </summary>
        private static UserNotifyManager mInstance;

        /// <summary>
        /// Returns the number of times user launches and brings the game to foreground
        /// </summary>
        public static int pFocusCount { get { return UserData.pInstance.SessionCount; } }

        /// <summary>
        /// Shows whether popups are being shown.
        /// </summary>
        private static bool mShowingPopupsInProgress = false;

        /// <summary>
        /// Total popups shown per day.
        /// </summary>
        private static int mTotalPopupsShown = 0;

        /// <summary>
        /// Raised when all user notifications have been handled.
        /// </summary>
        public static System.Action OnUserNotifyCompleted = null;

        /// <summary>
        /// Whether pause is ended.
        /// </summary>
        private bool mCheckForPopupOnAppPause = false;

        /// <summary>
        /// Time delay until which popup check needs to be held.
        /// We want to check for popups the next frame after the app is brought to forefront.
        /// There seems to be an issue with application focus and instance of the scene is not loaded at that time if queried.
        /// Hence we wait for a bit.
        /// </summary>
        private float mWaitDelayOnAppPause = 0.1f;

        /// <summary>
        /// Gets a value indicating whether this instance can show popups.
        /// </summary>
        /// <value><c>true</c> if this instance can show popups; otherwise, <c>false</c>.</value>
        private static bool pCanShowPopups
        {
            get
            {
                // Do not show any popups for first 1 session.
                if (UserData.pInstance.SessionCount <= 1)
                {
                    SelneRa.CGDebug.Log("UserNotify::Returning as session count is not enough : " + UserData.pInstance.SessionCount, CGDebug.Mask.UserNotify, CGDebug.Priority.Low);
                    return false;
                }

                // Popups need no exclusive panel open, the FSM in the "MainMenu" state, no active
                // tutorial, an active main menu and no banned-user popup. The order matters: the
                // null checks on DalvarenFSM.pInstance and UiMainMenu come before their members are
                // read.
                bool shouldAllowPopups = (GuiPanel._ExclusiveCount == 0) &&
                                         (DalvarenFSM.pInstance != null) &&
                                         (DalvarenFSM.pInstance.current.name == "MainMenu") &&
                                         (!Singleton<TutorialManager>.Instance.IsTutorialActive) &&
                                         (GuiSingleton<UiMainMenu>.Instance != null) &&
                                         (GuiSingleton<UiMainMenu>.Instance.gameObject.activeInHierarchy) &&
                                         (BannedUserPopup._Instance == null);

                // This block only runs when UserNotify logging is enabled. Its two early returns
                // give the same false that shouldAllowPopups would already give for those null
                // cases.
                if (CGDebug.CanLog(CGDebug.Mask.UserNotify))
                {
                    if (DalvarenFSM.pInstance == null)
                    {
                        CGDebug.Log("UserNotify::Returning : as DalvarenFSM.pInstance is null", CGDebug.Mask.UserNotify, CGDebug.Priority.Low);
                        return false;
                    }

                    if (GuiSingleton<UiMainMenu>.Instance == null)
                    {
                        CGDebug.Log("UserNotify::Returning : as UiMainMenu.Instance is null", CGDebug.Mask.UserNotify, CGDebug.Priority.Low);
                        return false;
                    }

                    string log = GuiPanel._ExclusiveCount + ", " + DalvarenFSM.pInstance.current.name + ", " + Singleton<TutorialManager>.Instance.IsTutorialActive + ", " + GuiSingleton<UiMainMenu>.Instance.gameObject.activeInHierarchy;
                    CGDebug.Log("UserNotify::Returning : " + log + UserData.pInstance.SessionCount, CGDebug.Mask.UserNotify, CGDebug.Priority.Low);
                }

                return shouldAllowPopups;
            }
        }
        #endregion

        #region Overriden MonoBehaviour functions

        /// <summary>
        /// On Awake
        /// </summary>
        private void Awake()
        {
           mInstance = this;
        }

        /// <summary>
        /// On Start
        /// </summary>
        private void Start()
        {

        }
        #endregion

        #region Popup logic

        /// <summary>
        /// Checks if there is a popup which needs to be popped
        /// </summary>
        public static void CheckForPopUps()
        {
            // Each round starts at the first notification in the list whose CanShow is true. Load
            // is called before CanShow so that notifications backed by persisted data are up to
            // date.
            if (pCanShowPopups == false)
            {
                return;
            }

            // A round already in progress is never restarted, so a focus regain during a round
            // does not reset mCurrentIndex.
            if (mShowingPopupsInProgress == true)
            {
                return;
            }

            for (int index = 0; index < mInstance._UserNotifyList.Count; index++)
            {
                mInstance._UserNotifyList[index].Load();
                if (mInstance._UserNotifyList[index].CanShow())
                {
                    SelneRa.CGDebug.Log("UserNotify::Showing " + mInstance._UserNotifyList[index].name, CGDebug.Mask.UserNotify, CGDebug.Priority.Low);
                    // The first popup is not shown here. The loading cursor stays up until Update
                    // counts down _UserNotifyDelay and then calls ShowPopups for mCurrentIndex.
                    UiLoadingCursor.Show(true);
                    if (mInstance != null)
                    {
                        mUserNotifyDelay = mInstance._UserNotifyDelay;
                    }

                    mCurrentIndex = index;
                    mShowingPopupsInProgress = true;
                    break;
                }

                SelneRa.CGDebug.Log("UserNotify::Not Showing " + mInstance._UserNotifyList[index].name, CGDebug.Mask.UserNotify, CGDebug.Priority.Low);
            }

            // When nothing qualified, the round ends at once: the per-round count is reset and
            // listeners are told the queue is finished.
            if (!mShowingPopupsInProgress)
            {
                mTotalPopupsShown = 0;
                if (OnUserNotifyCompleted != null)
                {
                    OnUserNotifyCompleted();
                }
            }
        }

        /// <summary>
        /// Show popup at current index
        /// </summary>
        private static void ShowPopups()
        {
            // Popups are not allowed in the current state.
            if ( pCanShowPopups == false )
            {
                return;
            }

            // All popups have been shown.
            if (mCurrentIndex >= mInstance._UserNotifyList.Count)
            {
                if (OnUserNotifyCompleted != null)
                {
                    OnUserNotifyCompleted();
                }

                mTotalPopupsShown = 0;
                mShowingPopupsInProgress = false;
                return;
            }

            // Already shown enough popups
            if (mTotalPopupsShown > GameDataConfig.GetInt("MaxPopupsToShow", 2))
            {
                mCurrentIndex = 0;
                mShowingPopupsInProgress = false;
                mTotalPopupsShown = 0; //reset total popups shown
                if (OnUserNotifyCompleted != null)
                {
                    OnUserNotifyCompleted();
                }

                return;
            }

            // If the current entry can no longer show, nothing is shown and the delay is not
            // re-armed. Update then waits on that entry's IsDone before it advances.
            if (mInstance._UserNotifyList != null &&
                mInstance._UserNotifyList.Count > 0 &&
                mCurrentIndex >= 0 &&
                mInstance._UserNotifyList[mCurrentIndex].CanShow())
            {
                mInstance._UserNotifyList[mCurrentIndex].Show();

                if (mInstance != null)
                {
                    mUserNotifyDelay = mInstance._UserNotifyDelay;
                }

                // Each successful Show restarts the countdown, so the next entry waits at least
                // _UserNotifyDelay seconds.
                mTotalPopupsShown++;
            }
        }
        #endregion

        #region MonoBehaviour events
        /// <summary>
        /// Update : check if popup is completed and show next popup
        /// </summary>
        private void Update()
        {
            // We want to check for popups the next frame after the app is brought to forefront.
            // There seems to be an issue with application focus and instance of the scene is not loaded at that time if queried.
            // Hence we wait for a bit.
            if (mCheckForPopupOnAppPause == true)
            {
                // After resume the check waits about 0.1 s, measured in frame time. Queue
                // processing is skipped until the wait ends.
                mWaitDelayOnAppPause -= Time.deltaTime;
                if (mWaitDelayOnAppPause <= 0.0f)
                {
                    CheckForPopUps();
                    mCheckForPopupOnAppPause = false;
                }
                else
                {
                    return;
                }
            }

            // Popups are not being shown.
            // Nothing to do.
            if (mShowingPopupsInProgress == false)
            {
                return;
            }

            // We should display next popup if current popup is completed
            if (mUserNotifyDelay > 0f)
            {
                // The delay only counts down while positive. A negative value marks it as elapsed,
                // and the IsDone check below relies on that.
                mUserNotifyDelay -= Time.deltaTime;

                // Disable cursor and proceed further as it is timeout.
                if (mUserNotifyDelay < 0f)
                {
                    // The delay has just expired, so the popup at mCurrentIndex is shown now.
                    // Advancing to the next index happens in later frames, once IsDone is true.
                    UiLoadingCursor.Show(false);
                    ShowPopups();
                    return;
                }
            }

            // Running past the end of the list, or losing the instance or list, ends the round.
            // Unlike ShowPopups, this path does not reset mTotalPopupsShown.
            if (mInstance == null || mInstance._UserNotifyList == null || mCurrentIndex >= mInstance._UserNotifyList.Count)
            {
                if (OnUserNotifyCompleted != null)
                {
                    OnUserNotifyCompleted();
                }

                mShowingPopupsInProgress = false;
                return;
            }

            if (mUserNotifyDelay < 0f &&
                mInstance._UserNotifyList[mCurrentIndex].IsDone())
            {
                // The next entry is tried only after the delay has elapsed and the current popup
                // reports done. ShowPopups then handles the end-of-list and per-round cap checks.
                mCurrentIndex++;
                ShowPopups();
            }
        }

        /// <summary>
        /// Called when application gets focus.
        /// </summary>
        /// <param name="inPauseCount">If set to <c>true</c> in pause count.</param>
        private void OnApplicationPause(bool inPauseCount)
        {
            // Gained Focus
            if (inPauseCount == false)
            {
                // This fires on resume only (pause == false). It re-arms the short wait before
                // CheckForPopUps runs again.
                mWaitDelayOnAppPause = 0.1f;
                mCheckForPopupOnAppPause = true;
            }
        }
        #endregion
    }
}
