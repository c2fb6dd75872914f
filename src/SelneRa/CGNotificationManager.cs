/*
 * Gathers friend requests, offline challenges, online-friend changes, version updates and
 * completed achievements into one queue of Notification records sorted by priority, then shows the
 * head of that queue as one UI panel at a time. While the user is logged in, Update calls Refresh
 * every _UpdateFrequency seconds. Refresh starts web requests and adds one to mLoadingCount for
 * each request, and each callback takes one off. When the count is at or below zero and no panel
 * is open, ShowNextNotification spawns a panel for queue[0]. That panel later calls
 * OnNotificationDone, which drops the panel and its queued record and shows the next one.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;
using SelneRa.Gameplay.Achievements;

namespace SelneRa
{
    public class CGNotificationManager : Singleton<CGNotificationManager>
    {
        /// <summary>
        /// Seconds between refreshes; Start and every config update overwrite it from the
        /// "FriendListUpdateFrequency" config value.
        /// </summary>
        public float _UpdateFrequency = 10f;

        float mElapsedTime = 0;
        /// <summary>
        /// AddToNotificationQueue keeps this list sorted by descending _Priority, and only index 0
        /// is ever shown. The priorities used here are: achievement 90, online friends 80, new
        /// challenges 70, completed challenges 65, friend requests 60, version update 50.
        /// </summary>
        List<Notification> mNotificationQueue = new List<Notification>();
        /// <summary>
        /// Panels that are currently open; while this list is not empty, no other notification is
        /// shown.
        /// </summary>
        List<NotificationsBase> mNotifications = new List<NotificationsBase>();

        /// <summary>
        /// Challenge IDs that have already produced a notification, so later polls return the same
        /// challenges without announcing them again; nothing here clears these lists.
        /// </summary>
        List<string> mNotificationChallenges = new List<string>();
        List<string> mNotificationChallengesCompleted = new List<string>();

        public event Action<int> OnUpdateChallengesCount;
        public event Action<int> OnUpdateBuddyRequestCount;

        /// <summary>
        /// Friend requests gathered across polls and deduplicated by _BuddyCode; FRIEND_REQUEST
        /// notifications hold this same list object, not a copy.
        /// </summary>
        List<CGPlayerInfo> mFriendRequests = new List<CGPlayerInfo>();

        /// <summary>
        /// Count of refresh requests still pending; Update shows nothing until it is at or below
        /// zero.
        /// </summary>
        int mLoadingCount;
        public int pLoadingCount
        {
            get { return mLoadingCount; }
            set { mLoadingCount = value; }
        }

        void Awake()
        {
            RegisterSingleton(this);
        }

        void Start()
        {
            // The frequency is read once before subscribing, so the first Update already uses the
            // configured value.
            OnConfigUpdated();

            GameDataConfig.OnConfigVariablesUpdated += OnConfigUpdated;

            FriendManager.OnlineFriendsEvent += HandleOnOnlineFriendsUpdated;

            // Subscribed with an anonymous delegate, which cannot be removed later with -=.
            SoccerHeroes.UI.Bag.UiRewardsBagScreen.OnOpenBagPanelClosed += delegate (string inBag)
            {
                Refresh();
            };

            CGAchievementManager.OnAchievementCompleted += HandleOnAchievementCompleted;
        }

        void OnConfigUpdated()
        {
            // Get seconds.
            _UpdateFrequency = GameDataConfig.GetFloat("FriendListUpdateFrequency", 10f);
        }

        void OnApplicationFocus(bool inFocus)
        {
            if (inFocus && UserData.pLoggedIn)
            {
                if (inFocus)
                {
                    // Resetting the timer keeps the periodic refresh from firing again right after
                    // the delayed one. Invoke looks the method up by its name string, so renaming
                    // Refresh would stop this call without a compile error.
                    mElapsedTime = 0;
                    // delay by a second
                    Invoke("Refresh", 1f);
                }
            }
        }

        void Update()
        {
            if (UserData.pLoggedIn)
            {
                mElapsedTime += Time.deltaTime;

                if (mElapsedTime >= _UpdateFrequency)
                {
                    // Refresh sets mElapsedTime back to 0, so this fires once per period.
                    Refresh();
                }

                // Waiting until every load is finished means the next panel is picked from a queue
                // that reflects the latest poll.
                if (mLoadingCount <= 0
                    && mNotificationQueue.Count > 0
                    && mNotifications.Count == 0)
                {
                    ShowNextNotification();
                }
            }
        }

        void ShowNextNotification()
        {
            if (mNotifications.Count == 0 && mNotificationQueue.Count > 0)
            {
                // A notification shows if FriendManager allows it. Failing that, it shows only if
                // it has _IgnoreNoShowZone set and no match is running. Otherwise the head stays
                // queued and Update retries every frame.
                if (FriendManager.pCanShowNotification || (mNotificationQueue[0]._IgnoreNoShowZone && !MatchLogic.pIsMatchOngoing))
                {
                    // The head is not removed here. OnNotificationDone removes it when its panel
                    // finishes, so each panel works on the live queued record.
                    if (mNotificationQueue[0]._Type == NotificationType.ONLINE_CHALLENGE)
                    {
                        UiFriendChallengeNotification notifyData = Show("Panel - Notification-ChallengeRecived") as UiFriendChallengeNotification;
                        if (notifyData != null)
                            notifyData.UpdateNotifyData(mNotificationQueue[0]);
                    }
                    else if (mNotificationQueue[0]._Type == NotificationType.ONLINE_FRIENDS)
                    {
                        UiFriendOnlineNotification notifyData;
                        notifyData = Show("Panel - FriendOnlineNotification") as UiFriendOnlineNotification;

                        if (notifyData != null)
                        {
                            // One player shows that player's profile picture; two or more show the
                            // multiple-friends sprite instead.
                            notifyData._ProfilePic.gameObject.SetActive(mNotificationQueue[0]._Players.Count == 1);
                            notifyData._MultipleFriendsSprite.SetActive(mNotificationQueue[0]._Players.Count > 1);
                            notifyData.Init(mNotificationQueue[0]);
                        }
                    }
                    else if (mNotificationQueue[0]._Type == NotificationType.OFFLINE_CHALLENGES)
                    {
                        UiOfflineChallengeNotification notifyData = Show("Panel - OfflineChallengeNotification") as UiOfflineChallengeNotification;
                        if (notifyData != null)
                            notifyData.Init(mNotificationQueue[0]);
                    }
                    else if (mNotificationQueue[0]._Type == NotificationType.FRIEND_REQUEST)
                    {
                        UiFriendRequestNotification notifyData = Show("Panel - Notification-FriendRequest") as UiFriendRequestNotification;
                        if (notifyData != null)
                        {
                            // This lets the panel report an accepted or declined request, which
                            // HandleOnUpdateFriendRequests then drops from mFriendRequests.
                            notifyData.OnUpdateFriendRequest += HandleOnUpdateFriendRequests;
                            notifyData.Init(mNotificationQueue[0]);
                        }
                    }
                    else if (mNotificationQueue[0]._Type == NotificationType.VERSION_UPDATE)
                    {
                        UiInboxNotification notifyData = Show("Panel - NotificationInbox") as UiInboxNotification;
                        if (notifyData != null)
                        {
                            notifyData.Init(mNotificationQueue[0]);
                        }
                    }
                    else if (mNotificationQueue[0]._Type == NotificationType.ACHIEVEMENT_COMPLETE_IN_UI)
                    {
                        UiAchievementNotification notifyData = Show("Panel - Notification-AchivementUnlocked") as UiAchievementNotification;
                        if (notifyData != null)
                            notifyData.Init(mNotificationQueue[0]);
                    }
                    else if (mNotificationQueue[0]._Type == NotificationType.PENDING_ACHIVEMENTS_NOTIFICATION)
                    {
                        UiAchievementsPendingNotification notifyData = Show("Panel - AchievementsPendingNotification") as UiAchievementsPendingNotification;
                        if (notifyData != null)
                            notifyData.Init(mNotificationQueue[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the prefab from Resources and instantiates it under the GUI root. The panel is
        /// added to mNotifications before it opens, and a whoosh sound plays. If the prefab is
        /// missing, it returns null and adds nothing to mNotifications, so the head stays queued
        /// and Update tries again on the next frame.
        /// </summary>
        public static NotificationsBase Show(string prefabName)
        {
            GameObject prefab = ResourceManager.LoadFromResources<GameObject>(prefabName);
            NotificationsBase notifyData = null;
            if (prefab != null)
            {
                notifyData = Utilities.Instantiate<NotificationsBase>(prefab, prefabName, GuiManager.Instance._Root.transform);
                Instance.mNotifications.Add(notifyData as NotificationsBase);
                notifyData.OpenNotification();

                AudioController.PlaySFX("Whoosh_Small", false, "SFX", 1.0f, 1, 0);
            }

            return notifyData;
        }

        public static void OnNotificationDone(NotificationsBase notification)
        {
            // Removing the panel empties mNotifications again, which lets the ShowNextNotification
            // call below and Update go on.
            Instance.mNotifications.Remove(notification);

            if (Instance.mNotificationQueue.Count > 0)
                Instance.mNotificationQueue.Remove(notification._Notification);

            Instance.ShowNextNotification();
        }

        /// <summary>
        /// Asks each open panel to close. Each panel leaves mNotifications through its own close
        /// path, which ends in OnNotificationDone.
        /// </summary>
        public static void HideAll()
        {
            for (int i = 0; i < Instance.mNotifications.Count; i++)
            {
                Instance.mNotifications[i].CloseNotification();
            }
        }

        /// <summary>
        /// The counter is reset to 0 before counting, so any count left from an earlier,
        /// overlapping refresh is discarded. One is then added per asynchronous check started:
        /// buddy requests, challenges and, when a PWFModeManager exists, the online-challenge
        /// check. For example, with a mode manager the count reaches 3, and the two web callbacks
        /// bring it down to 1. UpdateFriendList and CheckForVersionUpdate do not add to it.
        /// </summary>
        public void Refresh()
        {
            mElapsedTime = 0;
            mLoadingCount = 0;

            mLoadingCount++;

            // Update Buddy List.
            WSBuddySystem.GetBuddyRequests(OnGetBuddyRequests);

            mLoadingCount++;

            // Update Challenges.
            WSChallengeSystem.GetChallenges(OnGetChallenges);

            // Check for online Challenge
            if (PWFModeManager.pInstance != null)
            {
                mLoadingCount++;
                PWFModeManager.pInstance.CheckForOnlineChallenge();
            }

            UpdateFriendList();

            CheckForVersionUpdate();
        }

        VersionUpdateInfo mUpdateInfo;
        /// <summary>
        /// IsNewVersionAvailable fills mUpdateInfo by reference. Once it is set, the null check
        /// skips every later call, so the version notification is queued at most once per instance.
        /// </summary>
        void CheckForVersionUpdate()
        {
            if (mUpdateInfo == null && ProductVersionController.IsNewVersionAvailable(ref mUpdateInfo, true))
            {
                Notification notification = new Notification();
                notification._Type = NotificationType.VERSION_UPDATE;
                notification._ChallengeText = string.Format(Localization.Get("new_update_available"), mUpdateInfo.Version.ToString());
                notification._Priority = 50;

                AddToNotificationQueue(notification);
            }
        }

        /// <summary>
        /// Friend statuses are fetched only when connected, or in the editor, and only outside a
        /// multiplayer room. The request is skipped when the friend list is null or empty.
        /// </summary>
        public void UpdateFriendList()
        {
            if (Application.isEditor || Networking.CGMultiplayerManager.pIsConnected)
            {
                if (Networking.CGMultiplayerManager.pIsInRoom)
                {
                    CGDebug.Log("Not Fetching friends status User is in room : " + PhotonNetwork.room.Name, CGDebug.Mask.Friends);
                    return;
                }

                if (FriendManager.pInstance.pFriends != null && FriendManager.pInstance.pFriends.Count > 0)
                {
                    CGDebug.Log("Fetching friends status", CGDebug.Mask.Friends);
                    Networking.CGMultiplayerManager.FetchFriendsStatus(FriendManager.pInstance.GetFriendBuddyIds().ToArray());
                }
                else
                {
                    CGDebug.Log("No Friends in list, Dude have a social life", CGDebug.Mask.Friends);
                }
            }
        }

        /// <summary>
        /// A payload of "true" or "false" is not treated as a request list, so the reported count
        /// stays 0 whatever mFriendRequests holds. Any other payload is parsed as a CGPlayerInfo
        /// array, and players with an unseen _BuddyCode are added. A notification is queued only if
        /// at least one player is new. A parse exception is logged, and the count event still fires
        /// with 0.
        /// </summary>
        void OnGetBuddyRequests(WebServiceEvent inEvent, string inData, object inUserData)
        {
            if (inEvent == WebServiceEvent.COMPLETE)
            {
                int inCount = 0;
                if (!string.Equals(inData, "false") && !string.Equals(inData, "true"))
                {
                    CGDebug.Log("OnGetBuddyRequests : " + inData, CGDebug.Mask.Friends);

                    try
                    {
                        CGPlayerInfo[] requests = inData.FromJson<CGPlayerInfo[]>();

                        Notification notification = new Notification();
                        notification._Type = NotificationType.FRIEND_REQUEST;

                        bool hasNewRequests = false;
                        foreach (CGPlayerInfo info in requests)
                        {
                            if (mFriendRequests.Find(e => e._BuddyCode == info._BuddyCode) != null)
                                continue;
                            mFriendRequests.Add(info);
                            hasNewRequests = true;
                        }

                        // The notification holds mFriendRequests itself, so later removals through
                        // HandleOnUpdateFriendRequests also change the queued record.
                        notification._Players = mFriendRequests;
                        notification._Priority = 60;

                        if (hasNewRequests)
                            AddToNotificationQueue(notification);

                        inCount = mFriendRequests.Count;
                    }
                    catch (System.Exception exception)
                    {
                        CGDebug.LogException(exception);
                    }
                }

                if (OnUpdateBuddyRequestCount != null)
                    OnUpdateBuddyRequestCount(inCount);
            }

            // COMPLETE and ERROR each close out the request started in Refresh; any other event
            // leaves the counter unchanged.
            if (inEvent == WebServiceEvent.COMPLETE || inEvent == WebServiceEvent.ERROR)
                mLoadingCount--;
        }

        void HandleOnUpdateFriendRequests(CGPlayerInfo inPlayer)
        {
            if (inPlayer != null)
                mFriendRequests.Remove(inPlayer);
        }

        /// <summary>
        /// Challenges from blocked challengers and expired challenges are skipped. Every other
        /// pending challenge adds to challengeCount, but only pending challenges that are unseen
        /// and not complete are announced. Completed challenges are announced once each. The host
        /// challenge adds one to the count when it is pending and not expired, but it never creates
        /// a notification. For example, two new pending challenges give the
        /// "challenge_notification_more" banner with 2 and an empty ID; one gives the challenger's
        /// name and owner ID.
        /// </summary>
        void OnGetChallenges(WebServiceEvent inEvent, string inData, object inUserData)
        {
            if (inEvent == WebServiceEvent.COMPLETE)
            {
                int challengeCount = 0;
                int notificationChallenges = 0;
                int completedChallenges = 0;

                string challengerName = string.Empty,
                    challengeOwnerId = string.Empty,
                    opponentName = string.Empty,
                    opponentId = string.Empty;

                // A null parse result skips the loop, but the host challenge is still counted and
                // the count event still fires.
                CGChallengeData[] challenges = inData.FromJson<CGChallengeData[]>();
                if (challenges != null)
                {
                    foreach (CGChallengeData c in challenges)
                    {
                        if (FriendManager.IsBlocked(c.Challenger))
                        {
                            CGDebug.Log("User " + c.Challenger + " is blocked. skipping challenge", CGDebug.Mask.Gameplay);
                            continue;
                        }
                        if (c.HasExpired())
                        {
                            CGDebug.Log("Challenge Expired. Moving to next item");
                            continue;
                        }

                        if (c.State == CGChallengeData.ChallengeState.Pending)
                        {
                            if (!mNotificationChallenges.Contains(c.ChallengeID) && !c.IsComplete())
                            {
                                notificationChallenges++;
                                challengerName = c.ChallengerName;
                                challengeOwnerId = c.ChallengeOwnerUUID;
                                mNotificationChallenges.Add(c.ChallengeID);
                            }
                            challengeCount++;
                        }
                        else if (c.State == CGChallengeData.ChallengeState.Completed)
                        {
                            // Completed Challenges.
                            if (!mNotificationChallengesCompleted.Contains(c.ChallengeID))
                            {
                                completedChallenges++;
                                opponentName = c.OpponentName;
                                opponentId = c.Challenger;
                                mNotificationChallengesCompleted.Add(c.ChallengeID);
                            }
                        }
                    }
                }

                // Host Challenge.
                CGChallengeData hostChallege = HostChallengeSystem.GetHostChallenge();
                if (hostChallege != null)
                {
                    if (hostChallege.State == CGChallengeData.ChallengeState.Pending)
                    {
                        if (!hostChallege.HasExpired())
                        {
                            challengeCount++;
                        }
                    }
                }

                if (notificationChallenges > 0)
                {
                    string notifyBanner = string.Empty;
                    if (notificationChallenges == 1)
                        notifyBanner = string.Format(Localization.Get("challenge_notification_one"), challengerName);
                    else if (notificationChallenges > 1)
                    {
                        // With several challengers there is no single owner to link to, so the ID
                        // is cleared.
                        challengeOwnerId = string.Empty;
                        notifyBanner = string.Format(Localization.Get("challenge_notification_more"), notificationChallenges);
                    }

                    Notification notification = new Notification();
                    notification._Type = NotificationType.OFFLINE_CHALLENGES;
                    notification._ChallengeID = challengeOwnerId;
                    notification._ChallengeText = notifyBanner;
                    notification._Priority = 70;

                    AddToNotificationQueue(notification);
                }

                if (completedChallenges > 0)
                {
                    string notifyBanner = string.Empty;

                    if (completedChallenges == 1)
                        notifyBanner = string.Format(Localization.Get("competed_challenge_notification_one"), opponentName);
                    else if (completedChallenges > 1)
                    {
                        // For the same reason, several completed challenges leave no single
                        // opponent ID.
                        opponentId = string.Empty;
                        notifyBanner = string.Format(Localization.Get("completed_challenge_notification_more"), completedChallenges);
                    }

                    Notification notification = new Notification();
                    notification._Type = NotificationType.OFFLINE_CHALLENGES;
                    notification._ChallengeID = opponentId;
                    notification._ChallengeText = notifyBanner;
                    notification._Priority = 65;

                    // Both challenge notifications use the OFFLINE_CHALLENGES type, and
                    // AddToNotificationQueue merges by type. When both are queued in one pass,
                    // this one copies its ID and text into the first, which keeps priority 70.
                    AddToNotificationQueue(notification);
                }

                if (OnUpdateChallengesCount != null)
                    OnUpdateChallengesCount(challengeCount);
            }

            if (inEvent == WebServiceEvent.COMPLETE || inEvent == WebServiceEvent.ERROR)
                mLoadingCount--;
        }

        /// <summary>
        /// Finds the config entry whose id matches the achievement. The "{X}" placeholder in the
        /// banner is replaced with count[data.index - 1], so index is treated as 1-based. For
        /// example, counts [5, 10, 25] with index 2 give "10", and the ID becomes "10/10". If no
        /// config entry matches, the notification is still queued with empty text.
        /// _IgnoreNoShowZone lets it show outside a match even when FriendManager blocks other
        /// notifications.
        /// </summary>
        void HandleOnAchievementCompleted(CGAchievementData data)
        {
            if (data == null) return;
            CGAchievementConfig[] config = CGAchievementManager.pAchievements;
            if (config == null) return;

            Notification notification = new Notification();
            for (int i = 0; i < config.Length; i++)
            {
                if (data.id == config[i].id)
                {
                    CGAchievementConfig achievementConfig = CGAchievementManager.GetAchievementConfig(data.id);
                    if (data.banner_text != null)
                    {
                        notification._ChallengeText = data.banner_text.Replace("{X}", achievementConfig.count[data.index - 1].ToString());
                    }
                    notification._ChallengeID = achievementConfig.count[data.index - 1] + "/" + achievementConfig.count[data.index - 1];
                    notification._TexturePath = config[i].icon;
                    break;
                }
            }

            notification._Type = NotificationType.ACHIEVEMENT_COMPLETE_IN_UI;
            notification._Priority = 90;
            notification._IgnoreNoShowZone = true;

            AddToNotificationQueue(notification);
        }

        void HandleOnOnlineFriendsUpdated(List<CGPlayerInfo> statusUpdated)
        {
            // For a single update, an online, unblocked, idle friend is queued. A friend who went
            // offline is removed from the queued online-friends notification instead; the record
            // built here serves only as a list of players to match.
            if (statusUpdated.Count == 1)
            {
                if (statusUpdated[0]._IsOnline && !statusUpdated[0].pIsBlocked && !statusUpdated[0]._IsBusy)
                {
                    Notification notification = new Notification();
                    notification._Players = statusUpdated;
                    notification._Type = NotificationType.ONLINE_FRIENDS;
                    notification._Priority = 80;

                    AddToNotificationQueue(notification);
                }
                else if (!statusUpdated[0]._IsOnline)
                {
                    Notification notification = new Notification();
                    notification._Players = statusUpdated;
                    notification._Type = NotificationType.ONLINE_FRIENDS;

                    RemoveNotificationFromQueue(notification);
                }

                CGDebug.Log(statusUpdated[0].Name + ", " + statusUpdated[0]._IsOnline, CGDebug.Mask.Friends);
            }
            else if (statusUpdated.Count > 1)
            {
                // With several updates, the whole list is queued when at least one friend is
                // online and unblocked, including any offline or blocked entries. Offline,
                // unblocked friends are then removed from the queued record.
                int count = statusUpdated.FindAll(e => e._IsOnline && !e.pIsBlocked).Count;

                if (count > 0)
                {
                    Notification notification = new Notification();
                    notification._Players = statusUpdated;
                    notification._Type = NotificationType.ONLINE_FRIENDS;
                    notification._Priority = 80;
                    AddToNotificationQueue(notification);
                }

                count = 0;
                count = statusUpdated.FindAll(e => !e._IsOnline && !e.pIsBlocked).Count;

                if (count > 0)
                {
                    Notification notification = new Notification();
                    notification._Players = statusUpdated.FindAll(e => !e._IsOnline && !e.pIsBlocked);
                    notification._Type = NotificationType.ONLINE_FRIENDS;
                    RemoveNotificationFromQueue(notification);
                }
            }

            Refresh();
            // The decrement runs after Refresh has reset and rebuilt the counter. For example, 3
            // after Refresh becomes 2 here.
            mLoadingCount--;
        }

        /// <summary>
        /// Only the first queued notification of the same type is examined, and only ONLINE_FRIENDS
        /// records are changed. Players matching by _UUID are removed, and the record leaves the
        /// queue once it has no players. Other types pass through unchanged.
        /// </summary>
        public void RemoveNotificationFromQueue(Notification inNotification)
        {
            if (mNotificationQueue != null && mNotificationQueue.Count > 0)
            {
                Notification notification = mNotificationQueue.Find(p => { return p._Type == inNotification._Type; });

                if (notification != null)
                {
                    if (notification._Type == NotificationType.ONLINE_FRIENDS && notification._Players != null)
                    {
                        for (int i = 0; i < inNotification._Players.Count; i++)
                        {
                            CGPlayerInfo playerInfo = notification._Players.Find(p => { return p._UUID == inNotification._Players[i]._UUID; });

                            if (playerInfo != null)
                                notification._Players.Remove(playerInfo);
                        }

                        if (notification._Players.Count == 0)
                            mNotificationQueue.Remove(notification);
                    }
                }
            }
        }

        /// <summary>
        /// Null and NOT_SET notifications are ignored. When a record of the same type is already
        /// queued, ONLINE_FRIENDS appends players, with no duplicate check. OFFLINE_CHALLENGES
        /// replaces the ID and text, and ONLINE_CHALLENGE replaces the arena, room and players.
        /// Friend requests and both achievement types are appended as separate entries. Any other
        /// type, such as VERSION_UPDATE, is dropped while one of its type is queued.
        /// </summary>
        public void AddToNotificationQueue(Notification inNotification)
        {
            if (inNotification != null && inNotification._Type != NotificationType.NOT_SET)
            {
                Notification existingNotification = mNotificationQueue.Find(p => { return p._Type == inNotification._Type; });

                if (existingNotification != null)
                {
                    if (existingNotification._Type == NotificationType.ONLINE_FRIENDS)
                    {
                        existingNotification._Players.AddRange(inNotification._Players);
                    }
                    else if (existingNotification._Type == NotificationType.OFFLINE_CHALLENGES)
                    {
                        existingNotification._ChallengeID = inNotification._ChallengeID;
                        existingNotification._ChallengeText = inNotification._ChallengeText;
                    }
                    else if (existingNotification._Type == NotificationType.ONLINE_CHALLENGE)
                    {
                        existingNotification._Arena = inNotification._Arena;
                        existingNotification._RoomToJoin = inNotification._RoomToJoin;
                        existingNotification._Players = inNotification._Players;
                    }
                    else if (existingNotification._Type == NotificationType.FRIEND_REQUEST)
                    {
                        mNotificationQueue.Add(inNotification);
                    }
                    else if (existingNotification._Type == NotificationType.ACHIEVEMENT_COMPLETE_IN_UI)
                    {
                        mNotificationQueue.Add(inNotification);
                    }
                    else if (existingNotification._Type == NotificationType.PENDING_ACHIVEMENTS_NOTIFICATION)
                    {
                        mNotificationQueue.Add(inNotification);
                    }
                }
                else
                {
                    mNotificationQueue.Add(inNotification);
                }

                // Higher priority comes first. List.Sort is not stable, so entries with equal
                // priority may swap places on any add.
                mNotificationQueue.Sort((x, y) => y._Priority.CompareTo(x._Priority));
            }
        }
    }
}
