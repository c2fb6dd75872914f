/*
 * Base player whose status, app status, score and timestamps live in properties shared through
 * GetProperty and SetProperty, with change events raised from OnPropertiesUpdated. App status
 * drives an out-of-focus flow. A player goes OutOfFocus with a recorded time, and the master runs
 * a once-per-second counter against room time. If the player neither returns nor disconnects
 * before the configured timeout, OnOutOfFocusTimedOut lets a subclass end the player. A local
 * focus stall, set on regaining focus or losing the internet, makes the player read as OutOfFocus
 * without writing the shared value.
 */
#region References

using SelneRa.Networking;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

#endregion

namespace SelneRa.Gameplay
{
    public class Player : EntityBase
    {
        #region Variables (Public)

        /// <summary>
        /// Values are ordered by game progress and compared numerically; the last five names are
        /// aliases that share the number of an earlier value, not extra states.
        /// </summary>
        public enum Status
        {
            None = 0,
            Initialising = 1,
            InitCompleted = 2,
            WaitingGamePlaySetup = 3,
            GamePlaySetupDone = 4,
            EnteringGamePlay = 5,
            ReadyToPlay = 6,
            PlayerCountDownDone = 7,
            StartedPlaying = 8,
            InMenu = 9,
            Exited = 10,
            Ended = 11,
            PostGamePlay = 12,
            RematchAccepted = 13,
            RematchRejected = 14,
            PreGameplay = WaitingGamePlaySetup,
            SentLineupDetails = GamePlaySetupDone,
            ExpectedMatchDurationSet = EnteringGamePlay,
            SpawnedInStadium = PlayerCountDownDone,
            Ready = StartedPlaying,
        }

        /// <summary>
        /// Active equals None and CloseToNetwork equals Disconnected; comparisons such as
        /// pAppStatus &lt; OutOfFocus rely on the order None, OutOfFocus, Disconnected.
        /// </summary>
        public enum AppStatus
        {
            None = 0,
            OutOfFocus = 1,
            Disconnected = 2,
            Active = None,
            CloseToNetwork = Disconnected,
        }

        public const string GMPY_PROPKEY_Score = "scr";
        public const string PROPKEY_PlayerStatus = "pst";
        public const string PROPKEY_AppStatus = "appst";
        public const string PROPKEY_DisconnectedTime = "disconnected_time";
        public const string PROPKEY_LastOutOfFocusEpoch = "last_out_of_focus";

        #endregion

        #region Variables(Events)

        /// <summary>
        /// Raised only on an actual change of the shared value, from OnPropertiesUpdated, on each
        /// client that receives the update.
        /// </summary>
        public Action<Player> OnPlayerStatusChange;
        public Action<Player> OnAppStatusChange;

        #endregion Variables (Events)


        #region Implementation (Public)

        #region Properties

        public static List<Player> Players
        {
            get
            {
                return PlayerManager.Players;
            }
        }

        public virtual bool IsLocal { get; }
        public virtual bool IsMaster { get; protected set; }
        public virtual bool IsBot { get; protected set; }
        public virtual string NickName { get; }

        public virtual bool isInactive
        {
            get;
            set;
        }

        public virtual int Score
        {
            get
            {
                return GetScore();
            }
            set
            {
                SetScore(value);
            }
        }

        /// <summary>
        /// Integer division truncates, so 1500 ms gives 1 second.
        /// </summary>
        public int pPlayerTtl
        {
            get
            {
                return CGMultiplayerManager.pPlayerTTL / 1000; //ms to sec conv
            }
        }

        public virtual Status pStatus
        {
            get
            {
                // A player whose status was never written reads as Initialising.
                return GetProperty(PROPKEY_PlayerStatus, Status.Initialising);
            }
            set
            {
                Log($"Status set to: {value}", CGDebug.Mask.Gameplay, "Player");
                SetProperty(PROPKEY_PlayerStatus, value);
            }
        }

        public virtual AppStatus pAppStatus
        {
            get
            {
                // The local stall overrides the shared value on this client only; other clients
                // keep reading the stored property.
                return mFocusStall ? AppStatus.OutOfFocus : GetProperty(PROPKEY_AppStatus, AppStatus.None);
            }
            set
            {
                // Entering Disconnected also records the UTC time in the shared properties.
                if (value == AppStatus.Disconnected)
                {
                    pDisconnectedTime = DateTime.UtcNow;
                }
                Log($"App Status set to: {value}", CGDebug.Mask.Gameplay, "Player");
                SetProperty(PROPKEY_AppStatus, value);
            }
        }

        public DateTime pLastOutOfFocus
        {
            get
            {
                // Stored as an invariant-culture string, so every client parses it the same way.
                // An unset value parses back to DateTime.MinValue.
                return DateTime.Parse(GetProperty(PROPKEY_LastOutOfFocusEpoch, DateTime.MinValue.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
            }
            set
            {
                SetProperty(PROPKEY_LastOutOfFocusEpoch, value.ToString(CultureInfo.InvariantCulture));
            }
        }

        public DateTime pDisconnectedTime
        {
            get
            {
                return DateTime.Parse(GetProperty(PROPKEY_DisconnectedTime, DateTime.MinValue.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
            }
            private set
            {
                Log($"Disconnected Time Set: {value}", CGDebug.Mask.Gameplay, "Player");
                SetProperty(PROPKEY_DisconnectedTime, value.ToString(CultureInfo.InvariantCulture));
            }
        }
        #endregion Properties

        #region Getters

        public override void Init()
        {
            pLastOutOfFocus = DateTime.MinValue;
            // Subscribes to connectivity changes so the local stall follows the internet state.
            ConnectivityMonitor.AddListener(OnInternetStateChange);
        }

        public override void Reset()
        {
            base.Reset();
            // Score is a shared property, so the reset goes through SetScore, which a subclass may
            // restrict.
            Score = 0;
        }

        public virtual void StartOutOfFocusSimulation(DateTime focusLost)
        {
            // Only a player still at None starts the simulation, so a repeated call keeps the
            // first focus-lost time and a Disconnected player is left as it is.
            if (pAppStatus < AppStatus.OutOfFocus)
            {
                pLastOutOfFocus = focusLost;
                pAppStatus = AppStatus.OutOfFocus;
            }
        }

        public virtual void StopOutOfFocusSimulation()
        {
            // A Disconnected player is never brought back by this; None and OutOfFocus are reset
            // to None with no focus-lost time.
            if (pAppStatus < AppStatus.Disconnected)
            {
                pLastOutOfFocus = DateTime.MinValue;
                pAppStatus = AppStatus.None;
            }
        }

        protected override void OnPropertiesUpdated(Dictionary<string, object> properties)
        {
            // mPrevAppStatus suppresses repeated notifications when the key arrives with an
            // unchanged value; only the master starts the timeout counter.
            if (properties.ContainsKey(PROPKEY_AppStatus) && mPrevAppStatus != pAppStatus)
            {
                mPrevAppStatus = pAppStatus;
                OnAppStatusChange?.Invoke(this);
                if (pAppStatus == AppStatus.OutOfFocus && CGMultiplayerManager.pIsMaster)
                {
                    StartOutOfFocusCounter();
                }
            }
            if (properties != null)
            {
                if (properties.ContainsKey(PROPKEY_PlayerStatus))
                {
                    // The status is compared with the last value seen, so OnStatusChanged and the
                    // event fire once per actual change.
                    var status = (Status)properties[PROPKEY_PlayerStatus];
                    if (mPrevStatus != status)
                    {
                        mPrevStatus = status;
                        Log("Status Updated to: " + status, CGDebug.Mask.Gameplay, "Player");
                        // OnStatusChanged runs before the public event, so subclass reactions
                        // happen first.
                        OnStatusChanged();
                        OnPlayerStatusChange?.Invoke(this);
                    }
                }
            }
        }

        public virtual void OnMatchStarted() { }

        public virtual void OnMatchEnded() { }

        public virtual void OnMatchTied() { }

        /// <summary>
        /// Returns null when the player is not a T, unlike a direct cast.
        /// </summary>
        public T GetAs<T>() where T : Player
        {
            return this as T;
        }

        public static T GetLocalPlayer<T>() where T : Player
        {
            return PlayerManager.GetLocalPlayer<T>();
        }

        public static List<T> GetPlayersAs<T>() where T : Player
        {
            return PlayerManager.GetPlayersAs<T>();
        }

        #endregion Getters
        #endregion Implementation (Public)

        #region Implementation (Callbacks/Virtuals)

        protected virtual void OnPlayerDisconnectedPermanently()
        {

        }

        protected virtual void OnOutOfFocusTimedOut()
        {

        }

        protected virtual void OnStatusChanged()
        {
        }

        protected virtual void OnApplicationFocus(bool infocus)
        {
            if (IsLocal && infocus)
            {
                // On regaining focus, the local player reads as OutOfFocus for half a second.
                StartCoroutine(StallFocusReturnFor(0.5f));
            }
        }

        protected virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient)
        {
            // The new master takes over the timeout of a player who is still out of focus.
            if (pAppStatus == AppStatus.OutOfFocus && CGMultiplayerManager.pIsMaster)
            {
                StartOutOfFocusCounter();
            }
        }

        protected virtual void SetScore(int score)
        {
            SetProperty(GMPY_PROPKEY_Score, score);
        }

        protected virtual IEnumerator SimulationOutOfFocusCounter(float sec)
        {
            Log($"Starting Out Of Focus Counter, with: sec {sec}", CGDebug.Mask.Gameplay, "Player");
            // Example: focus lost at room time 10:00:00 with sec 25 gives a deadline of 10:00:25.
            // The loop checks once per second, so the end is noticed up to about a second late.
            var timeout = pLastOutOfFocus;
            timeout = timeout.AddSeconds(sec);
            bool cancelled = false;
            while (CGMultiplayerManager.pRoomTime < timeout)
            {
                // When master ownership moves, this client stops. The new master restarts the
                // counter in OnMasterClientSwitched.
                if (!PhotonNetwork.isMasterClient)
                {
                    cancelled = true;
                    Log($"Not master anymore cancelling simulation, Out Of Focus Time Out Counter", CGDebug.Mask.Gameplay, "Player");
                    yield break;
                }

                // Status None means the player came back in time.
                if (pAppStatus < AppStatus.OutOfFocus)
                {
                    cancelled = true;
                    Log($"Player has return before time out cancelling counter, Out Of Focus Time Out", CGDebug.Mask.Gameplay, "Player");
                    yield break;
                }

                // Once the player is Disconnected, the countdown stops without a timeout.
                if (pAppStatus == AppStatus.Disconnected)
                {
                    cancelled = true;
                    Log($"Player has disconnected cancelling counter, Out Of Focus Time Out", CGDebug.Mask.Gameplay, "Player");
                    yield break;
                }

                yield return new UnityEngine.WaitForSeconds(1);
            }
            if (!cancelled)
            {
                MasterSimulationLog($"Player, {Name} Out Of Focus Time Out, declaring disconnected permanently");
                // Time ran out with the player still OutOfFocus, so the subclass decides the
                // outcome.
                OnOutOfFocusTimedOut();
            }
        }

        #endregion Implementation (Callbacks/Virtuals)

        #region Implementation (Protected)

        protected virtual void LogError(string message, string prefix = "Player")
        {
            var log = LogFormatter(message, prefix);
            // Errors skip the CGDebug masks and go straight to the Unity console.
            UnityEngine.Debug.LogError(log);
        }

        protected virtual void Log(string message, CGDebug.Mask mask = CGDebug.Mask.Gameplay, string prefix = "Player")
        {
            var log = LogFormatter(message, prefix);
            CGDebug.Log(log, mask);
        }

        /// <summary>
        /// Empty here; CGPhotonPlayer routes it through CGMultiplayerManager.
        /// </summary>
        protected virtual void UniversalLog(string message, CGDebug.Mask mask = CGDebug.Mask.Gameplay, string prefix = "Player")
        {

        }
        protected virtual void MasterSimulationLog(string message, string prefix = "Player")
        {

        }
        #endregion Implementation(Protected)


        #region Implementation (Private)



        private Status mPrevStatus;
        private AppStatus mPrevAppStatus;
        private UnityEngine.Coroutine mOutOfFocusCounter;

        /// <summary>
        /// The deadline is recomputed from pLastOutOfFocus each time, so a restart does not extend
        /// it.
        /// </summary>
        void StartOutOfFocusCounter()
        {
            // The timeout in seconds comes from game config, or 25 when not configured.
            var timeOut = GameDataConfig.GetFloat("OutOfFocusTimeOut", 25);
            // The previous counter is stopped through its handle, so only one counter runs.
            if (mOutOfFocusCounter != null)
            {
                StopCoroutine(mOutOfFocusCounter);
            }
            mOutOfFocusCounter = StartCoroutine(SimulationOutOfFocusCounter(timeOut));
        }

        int GetScore()
        {
            return GetProperty<int>(GMPY_PROPKEY_Score);
        }

        private bool mFocusStall;
        void OnInternetStateChange(ConnectivityMonitor.Status status)
        {
            if (IsLocal)
            {
                // Only the local player stalls; any state other than Online counts as offline.
                mFocusStall = status != ConnectivityMonitor.Status.Online;
            }
        }

        private string LogFormatter(string message, string prefix)
        {
            // Prefixes each log with the room time, whether the player is local, and its identity
            // string.
            return $"UTC: {CGMultiplayerManager.pRoomTime}, {prefix}: {(IsLocal ? "Loc" : "Rem")} {ToString()}" + " : " + message;
        }

        public override string ToString()
        {
            // Example: a local master bot with ID 3 and no name prints " *Mas *Bot ID: 3, name:
            // -".
            return $"{(IsMaster ? " *Mas" : string.Empty)}{(IsBot ? " *Bot" : string.Empty)} ID: {ID}, name: {(string.IsNullOrEmpty(Name) ? "-" : Name)}";
        }

        public string ToStringFull()
        {
            return ToString() + $" \n\t\t App Status: {pAppStatus.ToString()}, \n\t\t Status: {pStatus}";
        }

        private IEnumerator StallFocusReturnFor(float sec)
        {
            mFocusStall = true;
            yield return new CGWaitForSecondsRealtime(sec);
            mFocusStall = false;
        }
        #endregion Implementation(Private)
    }
}
