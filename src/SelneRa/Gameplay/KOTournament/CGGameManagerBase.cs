/*
 * Runs the client side of a knockout tournament over Photon: it joins or creates a public or
 * private room, fills empty seats with bots, builds one stage match per group and stage, and moves
 * winners up through the stages. Init subscribes to player, connectivity and emoji events, and
 * DeInit undoes those subscriptions and leaves the room. Public or private entry points call
 * JoinTournament or CreateTournament, which listen for join failures. OnJoinedRoom then calls
 * OnJoiningTournament, which starts WaitAndStartTournament. Each stage match reports status
 * changes through OnMatchStatusChanged to protected hooks that subclasses override for the local
 * player's view.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SelneRa.Networking;

namespace SelneRa.Gameplay.KOTournament
{
    public class CGGameManagerBase : Photon.PunBehaviour
    {
        //-----------------------------------------------------------
        #region PUBLIC_MEMBERS

        private const string GDATACFG_KEY_PVT_PLAYER_TTL = "PvtPlayerTtlmsec";

        public const string TournamentStart = "TST";
        public const string RematchRequestKey = "RRQ";
        #endregion PUBLIC_MEMBERS

        #region PROTECTED_MEMBERS

        /// <summary>
        /// Arena settings of the tournament being joined or played.
        /// </summary>
        protected CGMatchArenaSettings.CGMatchAreana mArena;

        /// <summary>
        /// Represents the list of tournament matches played during a tournament
        /// </summary>
        protected List<CGKOTournamentStageMatch> mTournamentMatches = new List<CGKOTournamentStageMatch>();

        /// <summary>
        /// Set by StartTournament and cleared when a tournament is joined, created or restarted for
        /// a rematch. While it is false, a player who reports a group is routed to the first-stage
        /// match instead of to their current stage.
        /// </summary>
        private bool mHasTournamentStarted;
        #endregion PROTECTED_MEMBERS

        //-----------------------------------------------------------
        #region PRIVATE_MEMBERS

        /// <summary>
        /// Preface for the log messages, use this to filter on the debug console.
        /// </summary>
        private const string									LogPrefix = "CGGameManagerBase: ";

        /// <summary>
        /// Tells whether the application is about to enter a new tournament. This is required for local client when it faces connection issue
        /// </summary>
        protected bool mIsJoiningRoomFirstTime;

        /// <summary>
        /// Bot join timer that is picked up randomly from the  arena data, when timer reaches 0 bots will automatically join the tournament until players count is not  filled 
        /// </summary>
        private float mBotJoinTimer;

        /// <summary>
        /// User ids passed to CreatePrivateRoom when a private tournament is created.
        /// </summary>
        private string[] mExpectedUserIds;

        private KOTournamentPlayer mWinner;

        /// <summary>
        /// An empty value marks a public tournament. A non-empty value is the room name used to
        /// create or join a private room, and pIsPrivateTournament reads it.
        /// </summary>
        private string mPrivateTournamentName = string.Empty;
        #endregion PRIVATE_MEMBERS

        //-----------------------------------------------------------
        #region PROPERTIES

        public bool pIsPrivateTournament
        {
            get { return !string.IsNullOrEmpty(mPrivateTournamentName); }
        }
        #endregion PROPERTIES

        //-----------------------------------------------------------
        #region PUBLIC_REGION

        public virtual void Init(params object[] inObject)
        {
            PlayerManager.OnPlayerInstantiatedInNetwork += OnPlayersAddingToRoom;
            PlayerManager.OnPlayerDisconnectingPermanently += OnPlayerDisconnectedPermanently;
            ConnectivityMonitor.AddListener(OnInternetStateChange);

            EmojiData.Init();
        }

        public virtual void DeInit()
        {
            // Removes every subscription made in Init, plus the network event listener that
            // JoinTournament or CreateTournament may have added.
            PlayerManager.OnPlayerInstantiatedInNetwork -= OnPlayersAddingToRoom;
            PlayerManager.OnPlayerDisconnectingPermanently -= OnPlayerDisconnectedPermanently;
            CGMultiplayerManager.OnNetworkEventCall -= OnNetworkEvenCallback;

            ConnectivityMonitor.RemoveListener(OnInternetStateChange);
            // A client that is alone in the room closes it. Otherwise it only leaves, so the
            // remaining players keep the room.
            if (PhotonNetwork.otherPlayers != null)
            {
                if (PhotonNetwork.otherPlayers.Length == 0)
                {
                    CGMultiplayerManager.CloseRoom();
                }
                else
                {
                    CGMultiplayerManager.LeaveRoom();
                }
            }
            if (this != null)
            {
                // Destroys the whole GameObject this component sits on. The loop below still runs
                // in this frame, because Unity carries out Destroy at the end of the frame.
                Destroy(this.gameObject);
            }
            for (int index = 0; index < mTournamentMatches.Count; index++)
            {
                mTournamentMatches[index].DeInit();
            }
            if(EmojiData.pInstance != null)
            {
                EmojiData.pInstance.DeInit();
            }
        }

        /// <summary>
        /// Public entry point for matchmaking. It stores the arena, drops any room the client is
        /// still in, clears PlayerManager's player list and then starts the lobby-waiting
        /// JoinTournament coroutine. OnJoinedRoom and OnNetworkEvenCallback also call it to retry
        /// with a new room.
        /// </summary>
        public virtual void JoinTournament(CGMatchArenaSettings.CGMatchAreana settings)
        {
            mArena = settings;
            if(CGMultiplayerManager.pIsInRoom)
            {
                if(PhotonNetwork.otherPlayers.Length == 0)
                {
                    CGMultiplayerManager.CloseRoom();
                }
                else
                {
                    CGMultiplayerManager.LeaveRoom();
                }
            }
            PlayerManager.Reset();
            StartCoroutine(JoinTournament());
        }

        /// <summary>
        /// Creates a named private room for the given users. When online is false, the room waits
        /// for players only as long as the configured TTL, and join failures are not listened for.
        /// </summary>
        public virtual void CreatePrivateTournament(CGMatchArenaSettings.CGMatchAreana arena, string privateTournamentName, string[] expectedUserIds, bool online = true)
        {
            mPrivateTournamentName = privateTournamentName;
            mExpectedUserIds = expectedUserIds;
            mArena = arena;
            StartCoroutine(CreateTournament(online));
        }

        public virtual void JoinPrivateTournament(string privateTournamentName, CGMatchArenaSettings.CGMatchAreana arena)
        {
            mPrivateTournamentName = privateTournamentName;
            mArena = arena;
            StartCoroutine(JoinTournament());
        }

        /// <summary>
        /// Runs once per room entry. Only the master builds the stage match list, but every client
        /// starts WaitAndStartTournament and refreshes the bot timer, which does nothing on
        /// non-master clients.
        /// </summary>
        public virtual void OnJoiningTournament()
        {
            Log("On joining tournament");
            if (CGMultiplayerManager.pIsMaster)
            {
                CreateTournamentStageMatches();
            }
            // Started by its name, so the StopCoroutine("WaitAndStartTournament") calls in
            // OnMasterClientSwitched and JoinTournament can stop this instance.
            StartCoroutine("WaitAndStartTournament");
            RefreshBotJoinTimer();
        }

        public override void OnJoinedRoom()
        {
            // Only the first OnJoinedRoom after a join or create request is handled. The flag is
            // cleared after OnJoiningTournament, but stays set on the rejoin path below, where
            // JoinTournament sets it again anyway.
            if (mIsJoiningRoomFirstTime)
            {
                if (pIsPrivateTournament == false)
                {
                    // In a public room, finding any other player marked inactive makes the client
                    // close this room, stop listening for join failures and matchmake again with
                    // the same arena, without starting the tournament here.
                    foreach (PhotonPlayer player in PhotonNetwork.otherPlayers)
                    {
                        if (player.IsInactive)
                        {
                            PhotonNetwork.room.IsOpen = false;
                            CGMultiplayerManager.OnNetworkEventCall -= OnNetworkEvenCallback;
                            JoinTournament(this.mArena);
                            return;
                        }
                    }
                }

                OnJoiningTournament();
                mIsJoiningRoomFirstTime = false;
            }
        }

        public override void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
        {

        }

        /// <summary>
        /// Takes over master duties while the tournament has not started. The bot timer is
        /// refreshed because only the master runs it, and the start coroutine is restarted so its
        /// waits begin again.
        /// </summary>
        public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
        {
            if (!pIsTournamentStarted)
            {
                RefreshBotJoinTimer();
                if (newMasterClient.IsLocal)
                {
                    // The new master gives any player still at group 0 a group based on list
                    // position. For example, with 2 players per match, indices 0 and 1 go to group
                    // 1 and index 2 goes to group 2. Players below InitCompleted are initialised
                    // so that pAllPlayersJoined can become true.
                    for (int i = 0; i < PlayerManager.Players.Count; i++)
                    {
                        CGKOTournamentPlayer _player = PlayerManager.Players[i] as CGKOTournamentPlayer;
                        if (_player.pGroupId == 0)
                        {
                            if (_player.pGroupId == 0 || _player.pCurrentStage == TournamentStages.None)
                            {
                                _player.AssignGroup(i / mArena._PlayersPerMatch + 1);
                            }
                        }
                        if (_player.pStatus < Player.Status.InitCompleted)
                        {
                            _player.Init();
                        }
                    }
                }
                StopCoroutine("WaitAndStartTournament");
                StartCoroutine("WaitAndStartTournament");
            }
        }

        public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
        {
            base.OnPhotonPlayerConnected(newPlayer);
            // Photon's player list is added to the number of bots in PlayerManager. When the sum
            // reaches the arena's player count, the room is closed to new joiners.
            if (PhotonNetwork.playerList.Length + PlayerManager.Players.FindAll(X => X.IsBot).Count == mArena._PlayersCount)
            {
                CloseRoom();
            }

            RefreshBotJoinTimer();
        }
        #endregion PUBLIC_REGION

        #region Protexted Virtual Regions
        /// <summary>
        /// The current CGMatch cast to a stage match. It is null when there is no current match or
        /// when it is of another match type.
        /// </summary>
        protected CGKOTournamentStageMatch mLocalMatch
        {
            get { return CGMatch.pCurrentMatch as CGKOTournamentStageMatch; }
        }

        /// <summary>
        /// On the master, every player still at PreGameplay or earlier is moved to
        /// GamePlaySetupDone. After that, pIsTournamentStarted holds, and WaitAndStartTournament
        /// will not call this again. The room is closed on every client.
        /// </summary>
        protected virtual void StartTournament()
        {
            if (CGMultiplayerManager.pIsMaster)
            {
                PlayerManager.Players.ForEach((Player x) =>
                {
                    if (x.pStatus <= Player.Status.PreGameplay)
                    {
                        x.pStatus = Player.Status.GamePlaySetupDone;
                    }
                });
            }

            mHasTournamentStarted = true;
            CloseRoom();
        }

        /// <summary>
        /// Fires the local hook only if the local player is in this match. It also stops listening
        /// for join failures, so a later JoinRoomFailed no longer triggers a rejoin or the error
        /// popup.
        /// </summary>
        protected void PlayersEnteringGamePlay(CGKOTournamentStageMatch match)
        {
            List<CGKOTournamentPlayer> players = match.GetPlayersInMatch<CGKOTournamentPlayer>();
            foreach (CGKOTournamentPlayer player in players)
            {
                if (player.IsLocal)
                {
                    OnLocalPlayerEnteringGamePlay(match);
                    CGMultiplayerManager.OnNetworkEventCall -= OnNetworkEvenCallback;
                    break;
                }
            }
        }

        /// <summary>
        /// Passes the match on to the local hook only when the local player is one of its players,
        /// and stops scanning after the first local match.
        /// </summary>
        protected void PlayersReadyForMatch(CGKOTournamentStageMatch match)
        {
            List<CGKOTournamentPlayer> players = match.GetPlayersInMatch<CGKOTournamentPlayer>();
            foreach (CGKOTournamentPlayer player in players)
            {
                if (player.IsLocal)
                {
                    OnLocalMatchPlayersReadyForMatch(match);
                    break;
                }
            }
        }

        /// <summary>
        /// Like PlayersReadyForMatch, for the PlayersReadyToPlay status: only a match containing
        /// the local player reaches the hook.
        /// </summary>
        protected void PlayersReadyToPlay(CGKOTournamentStageMatch match)
        {
            List<CGKOTournamentPlayer> players = match.GetPlayersInMatch<CGKOTournamentPlayer>();
            foreach (CGKOTournamentPlayer player in players)
            {
                if (player.IsLocal)
                {
                    OnLocalMatchPlayersReadyToPlay(match);
                    break;
                }
            }
        }

        /// <summary>
        /// Called when a match has successfully started
        /// </summary>
        /// <param name="matchStarted"></param>
        protected virtual void MatchStarted(CGMatch matchStarted)
        {
            List<CGKOTournamentPlayer> players = matchStarted.GetPlayersInMatch<CGKOTournamentPlayer>();
            foreach (CGKOTournamentPlayer player in players)
            {
                if (player.IsLocal)
                {
                    OnLocalPlayerMatchStarted(matchStarted);
                    break;
                }
            }
        }

        /// <summary>
        /// Called when a previously started match is aborted
        /// </summary>
        /// <param name="abortedMatch"></param>
        protected virtual void MatchAborted(CGKOTournamentStageMatch abortedMatch)
        {
            List<CGKOTournamentPlayer> players = abortedMatch.GetPlayersInMatch<CGKOTournamentPlayer>();
            if (players != null && players.Count > 0)
            {
                // This is true when at least one player in the match is neither Exited nor at
                // AppStatus CloseToNetwork or beyond. The local handler then runs only if the
                // local player is the one gone while the others remain.
                bool hasOtherPlayersConnected = players.Count - players.FindAll(p => p.pStatus == Player.Status.Exited || p.pAppStatus >= Player.AppStatus.CloseToNetwork).Count > 0;
                for (int i = 0; i < players.Count; i++)
                {
                    if (players[i].IsLocal)
                    {
                        if (players[i].pStatus == Player.Status.Exited || players[i].pAppStatus >= Player.AppStatus.CloseToNetwork)
                        {
                            if (hasOtherPlayersConnected)
                            {
                                OnLocalPlayerMatchAborted(abortedMatch);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every local player in the match gets the ended hook, with no early exit. After that,
        /// only the master advances the bracket, and only when the match produced a winner.
        /// </summary>
        protected virtual void MatchEnded(CGMatch matchEnded)
        {
            List<CGKOTournamentPlayer> players = matchEnded.GetPlayersInMatch<CGKOTournamentPlayer>();
            foreach (CGKOTournamentPlayer player in players)
            {
                if (player.IsLocal)
                {
                    OnLocalPlayerMatchEnded(matchEnded);
                }
            }

            if (CGMultiplayerManager.pIsMaster)
            {
                if (matchEnded.GetWinner() != null)
                {
                    CGKOTournamentStageMatch matchStage = matchEnded as CGKOTournamentStageMatch;
                    CGKOTournamentPlayer winner = matchStage.GetWinner() as CGKOTournamentPlayer;
                    if (matchStage.pStage == TournamentStages.Final)
                    {
                        // A Final win increments the winner's session win count and ends the whole
                        // tournament through OnTournamentEnded.
                        winner.pTournamentsWonInSession++;
                        OnTournamentEnded(winner);
                    }
                    else
                    {
                        Log(" Stage match ended is " + matchStage.pGroupId + "\t winner is" + winner.Name);
                        // Maps the winner's group to its group in the next stage. For example,
                        // with 2 players per match, groups 1 and 2 feed group 1 and groups 3 and 4
                        // feed group 2: (3 - 1) / 2 + 1 = 2.
                        int newGroup = (winner.pGroupId - 1) / mArena._PlayersPerMatch + 1;
                        winner.AssignGroup(newGroup);
                        matchStage.DeInit();
                    }
                }
            }
        }

        /// <summary>
        /// Finds the highest score among players whose AppStatus is None, then collects all such
        /// players with that score as the tied set. For example, scores 3, 5 and 5 give two tied
        /// players at 5. If every score is 0, all active players are tied.
        /// </summary>
        protected void MatchTied(CGMatch match)
        {
            List<CGKOTournamentPlayer> players = match.GetPlayersInMatch<CGKOTournamentPlayer>();
            int highestScore = 0;
            foreach (Player p in players)
            {
                if (p.pAppStatus == Player.AppStatus.None && p.Score > highestScore)
                {
                    highestScore = p.Score;
                }
            }
            List<CGKOTournamentPlayer> tiedPlayers = players.FindAll(player => player.Score == highestScore && player.pAppStatus == Player.AppStatus.None);
            foreach (CGKOTournamentPlayer player in players)
            {
                if (player.IsLocal)
                {
                    OnLocalMatchTied(match);
                }
                // On the master, tied bots are set back to GamePlaySetupDone, since no client
                // input will move them forward for the replay.
                if (CGMultiplayerManager.pIsMaster)
                {
                    if (player.IsBot && tiedPlayers.Contains(player))
                    {
                        player.pStatus = Player.Status.GamePlaySetupDone;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the local player as RematchAccepted. The RematchAccepted case of
        /// OnPlayerStatusChanged then counts the votes.
        /// </summary>
        protected void RequestRematch()
        {
            CGKOTournamentPlayer _player = PlayerManager.GetLocalPlayer<CGKOTournamentPlayer>();
            if (_player == null)
            {
                LogError("Local Player is null, ignoring rematch request");
                return;
            }
            _player.pStatus = Player.Status.RematchAccepted;
        }

        /// <summary>
        /// Only the master of a public tournament runs the bot countdown. While seats are empty,
        /// the delay depends on progress: the FirstMatchBotJoinTime config value (default 0.5)
        /// before the vs-bot tutorial is done, SecondMatchJoinTime until the tutorial bot matches
        /// are finished, and a random value from the arena's bot join frequency after that. A full
        /// room sets 0, which stops the countdown in Update.
        /// </summary>
        protected void RefreshBotJoinTimer()
        {
            if(CGMultiplayerManager.pIsMaster && string.IsNullOrEmpty(mPrivateTournamentName))
            {
                if(PlayerManager.Players.Count < mArena._PlayersCount)
                {
                    //Normal Guest Flow

                    if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot"))
                    {
                        if (SHBasicsTutorialFlowManager.FinishedBotMatches())
                        {
                            mBotJoinTimer = mArena._BotJoinFrequency.GetRandomValue();
                        }
                        else
                        {
                            mBotJoinTimer = GameDataConfig.GetFloat("SecondMatchJoinTime", .5f);
                        }
                    }
                    else
                    {
                        mBotJoinTimer = GameDataConfig.GetFloat("FirstMatchBotJoinTime", .5f);
                    }
                }
                else
                {
                    mBotJoinTimer = 0f;
                }
            }         
        }

        protected virtual void OnLocalPlayerEnteringGamePlay(CGKOTournamentStageMatch match)
        {
        }

        protected virtual void OnLocalMatchPlayersReadyForMatch(CGKOTournamentStageMatch match)
        {
        }

        protected virtual void OnLocalMatchPlayersReadyToPlay(CGKOTournamentStageMatch match)
        {
        }

        protected virtual void OnLocalPlayerMatchStarted(CGMatch match)
        {
        }

        protected virtual void OnLocalPlayerMatchAborted(CGKOTournamentStageMatch match)
        {
        }

        protected virtual void OnLocalPlayerMatchEnded(CGMatch match)
        {

        }

        protected virtual void OnLocalMatchTied(CGMatch matchTied)
        {
        }

        protected virtual void OnTournamentEnded(CGKOTournamentPlayer winner)
        {
        }

        protected virtual void OnRequestingRematch(CGKOTournamentPlayer playerRequested)
        {

        }

        protected virtual void OnPlayerDisconnectedPermanently(Player player)
        {

        }

        /// <summary>
        /// This will be called only by master client
        /// </summary>
        /// <param name="player"></param>
        protected virtual void OnPlayersAddingToRoom(Player player)
        {
            int playersCount = PlayerManager.Players.Count;
            if (playersCount <= mArena._PlayersCount)
            {
                CGKOTournamentPlayer _player = player as CGKOTournamentPlayer;
                // Hooks the player's group assignment and status changes into this manager before
                // any group is assigned, so the assignment below is already observed.
                _player.OnAssigningGroupId += OnAssigningGroupIdForPlayer;
                _player.OnPlayerStatusChange += OnPlayerStatusChanged;
                if (_player.pGroupId == 0)
                {
                    // A new player gets a group by join order. With 2 players per match, the 1st
                    // and 2nd players get group 1 and the 3rd gets group 2: (3 - 1) / 2 + 1.
                    _player.AssignGroup((playersCount - 1) / mArena._PlayersPerMatch + 1);
                }
                else
                {
                    // A player who already has a group goes to the first-stage match if they have
                    // no stage or the tournament has not started. Otherwise they go straight back
                    // into the match for their current stage.
                    if (_player.pCurrentStage == TournamentStages.None || mHasTournamentStarted == false)
                    {
                        OnAssigningGroupIdForPlayer(_player);
                    }
                    else
                    {
                        AddPlayersToMatch(_player, _player.pCurrentStage);
                    }
                }
                Log("Player: " + player.Name + " has been added, Total players in room: " + playersCount);
                // Only the exact count triggers RoomFull. Players beyond the arena's count fail
                // the check above and get no group or subscriptions.
                if (playersCount == mArena._PlayersCount)
                {
                    Log("Room full. Total players in room: " + playersCount);
                    RoomFull();
                }
            }
        }

        protected virtual void OnPlayerStatusChanged(Player player)
        {
            switch (player.pStatus)
            {
                // An exit is applied to the first open match (status below Closed) that contains
                // the player. A full match keeps the player and marks them Exited. A match that is
                // not yet full drops them, freeing the seat.
                case Player.Status.Exited:
                    foreach (CGKOTournamentStageMatch match in mTournamentMatches)
                    {

                        if (match.GetStatus() < CGMatch.Status.Closed)
                        {
                            List<CGKOTournamentPlayer> matchPlayers = match.GetPlayersInMatch<CGKOTournamentPlayer>();
                            CGKOTournamentPlayer playerFound = matchPlayers.Find(p => p == player as CGKOTournamentPlayer);
                            if (playerFound != null)
                            {
                                if (matchPlayers.Count == mArena._PlayersPerMatch)
                                {
                                    playerFound.pStatus = Player.Status.Exited;
                                }
                                else
                                {
                                    match.RemovePlayerFromMatch(playerFound);
                                }
                                break;
                            }
                        }
                    }
                    break;

                case Player.Status.RematchAccepted:
                case Player.Status.RematchRejected:
                    // Rematch votes are counted only when the room has its full player count and
                    // no player has a status below Exited, that is, once everyone has finished
                    // playing and reached a post-match state.
                    if (PlayerManager.Players.Count == this.mArena._PlayersCount)
                    {
                        List<Player> players = PlayerManager.Players.FindAll(p => (p.pStatus < Player.Status.Exited));
                        if (players == null || players.Count == 0)
                        {
                            int rematchAcceptedPlayers = PlayerManager.Players.FindAll(p => p.pStatus == Player.Status.RematchAccepted).Count;
                            // A player whose AppStatus is anything other than None counts as a
                            // rejection, even if they never voted.
                            int rematchRejectedPlayers = PlayerManager.Players.FindAll(p => p.pStatus == Player.Status.RematchRejected || p.pAppStatus != Player.AppStatus.None).Count;

                            // Examples with 4 players: 1 accepted and 0 rejected makes this the
                            // first request. 4 accepted starts the rematch. 2 accepted and 2
                            // rejected ends it. 1 accepted, 1 rejected and 2 undecided waits in a
                            // public room, but ends at once in a private one.
                            if (rematchAcceptedPlayers == 1 && rematchRejectedPlayers == 0)
                            {
                                OnRequestingRematch(player as CGKOTournamentPlayer);
                            }
                            else if (rematchAcceptedPlayers == this.mArena._PlayersCount)
                            {
                                OnPlayersReadyForRematch();
                            }
                            else if (rematchAcceptedPlayers + rematchRejectedPlayers == this.mArena._PlayersCount)
                            {
                                OnPlayersRejectingRematch();
                            }
                            else if (rematchRejectedPlayers > 0 && pIsPrivateTournament)
                            {
                                OnPlayersRejectingRematch();
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Restarts the tournament in the same room. The flag is cleared on every client, but only
        /// the master resets statuses and stages, rebuilds the matches and reassigns groups.
        /// </summary>
        protected virtual void OnPlayersReadyForRematch()
        {
            mHasTournamentStarted = false;

            if (CGMultiplayerManager.pIsMaster)
            {
                for (int i = 0; i < PlayerManager.Players.Count; i++)
                {
                    PlayerManager.Players[i].pStatus = Player.Status.InitCompleted;
                    CGKOTournamentPlayer _player = PlayerManager.Players[i] as CGKOTournamentPlayer;
                    _player.pCurrentStage = TournamentStages.None;
                }
                // Stage matches are rebuilt before groups are reassigned, so any match lookup
                // triggered by a new group runs against the fresh list rather than the finished
                // matches.
                CreateTournamentStageMatches();
                for (int i = 0; i < PlayerManager.Players.Count; i++)
                {
                    CGKOTournamentPlayer _player = PlayerManager.Players[i] as CGKOTournamentPlayer;
                    _player.AssignGroup(i / mArena._PlayersPerMatch + 1);
                }
                StartCoroutine(WaitAndStartTournament());
            }
        }

        /// <summary>
        /// Moves the local player to PostGamePlay. On the master, every bot is moved too, so bots
        /// never stay waiting on a rematch.
        /// </summary>
        protected virtual void OnPlayersRejectingRematch()
        {
            CGKOTournamentPlayer _player = PlayerManager.GetLocalPlayer<CGKOTournamentPlayer>();
            _player.pStatus = Player.Status.PostGamePlay;

            //auto reject all bots if request for rematch comes
            if (CGMultiplayerManager.pIsMaster)
            {
                List<Player> bots = PlayerManager.Players.FindAll(p => p.IsBot);
                for (int i = 0; i < bots.Count; i++)
                {
                    bots[i].pStatus = Player.Status.PostGamePlay;
                }
            }
        }

        /// <summary>
        /// Puts the player into the match for their group at the given stage. If that match is
        /// missing or has moved past Waiting, it is replaced by a new one for the same stage and
        /// group. List.Remove with a null match simply returns false.
        /// </summary>
        protected virtual void AddPlayersToMatch(CGKOTournamentPlayer player, TournamentStages stage)
        {
            CGKOTournamentStageMatch match = mTournamentMatches.Find(m => m.pStage == stage && m.pGroupId == player.pGroupId);
            Log("Add players to match"+player.Name+"\t"+stage+"\t"+player.pGroupId+"\t"+(match == null));
            if (match == null || match.GetStatus() != CGMatch.Status.Waiting)//we are using this if the player joins the match ,after all the players got ready ,before the match started 
            {
                mTournamentMatches.Remove(match);
                match = CreateStageMatch<CGKOTournamentStageMatch>(stage, player.pGroupId);
            }

            if (player.IsLocal)
            {
                // Registers the match as the client's current match, which mLocalMatch and the
                // wait helpers read.
                CGMatch.PrivateSetLocalMatch(match);
            }
            match.AddPlayersToMatch(player);
        }
        #endregion

        #region Protected CG region

        /// <summary>
        /// The single place where stage matches are made. Each new match is added to
        /// mTournamentMatches and subscribed to OnMatchStatusChanged, which is how every match
        /// status reaches the hooks in this class.
        /// </summary>
        protected virtual T CreateStageMatch<T>(TournamentStages stage, int groupAllowed) where T : CGKOTournamentStageMatch, new()
        {
            T match = new T();
            match.pStage = stage;
            match.pGroupId = groupAllowed;
            mTournamentMatches.Add(match);
            match.OnMatchStatusChanged += OnMatchStatusChanged;
            return match;
        }
        protected virtual void Start()
        {
        }

        /// <summary>
        /// Updates every tournament matches and handles timers for bot joining in  multiplayer scenario
        /// </summary>
        protected virtual void Update()
        {
            // Every stage match, including finished ones still in the list, is ticked each frame.
            for (int i = 0; i < this.mTournamentMatches.Count; i++)
            {
                CGKOTournamentStageMatch mTournamentMatch = this.mTournamentMatches[i];
                mTournamentMatch.OnUpdate();
            }

            // The bot countdown runs only on the master, while online and in a room, while seats
            // remain empty and while the timer is positive. A timer of 0 or below therefore pauses
            // bot joining until RefreshBotJoinTimer sets it again.
            if (CGMultiplayerManager.pIsMaster && ConnectivityMonitor.pIsInternetAvailable && CGMultiplayerManager.pIsInRoom && Application.isPlaying && PlayerManager.Players.Count < mArena._PlayersCount && this.mBotJoinTimer > 0.0f)
            {
                this.mBotJoinTimer -= Time.deltaTime;
                // In the last second before the final bot, the open room is closed, so a human
                // cannot take the seat the bot is about to fill.
                if (mBotJoinTimer <= 1f && PhotonNetwork.room.IsOpen && PlayerManager.Players.Count == mArena._PlayersCount - 1)//Close the room to prevent any new players from joining before the last bot is added
                {
                    CloseRoom();
                }
                if (this.mBotJoinTimer <= 0f && PlayerManager.Players.Count < mArena._PlayersCount)
                {
                    Log("Real players waiting is over, adding Bots to tournament");
                    CreateNewBotPlayer();

                    //If there is less amount of players, adjust time for ne next bot 
                    if (PlayerManager.Players.Count < mArena._PlayersCount - 1)
                    {
                        if (Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialvsBot"))
                        {
                            mBotJoinTimer = mArena._BotJoinFrequency.GetRandomValue();
                        }
                       else
                        {
                            mBotJoinTimer = GameDataConfig.GetFloat("FirstMatchBotJoinTime", .5f);
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Start tournament if and only if all players have been instantiated in the network and no player is at the stage of PreMatch
        /// </summary>
        /// <returns></returns>
        private IEnumerator WaitAndStartTournament()
        {
            // Polls every half second until the client is connected and pAllPlayersJoined holds.
            // It then waits the arena's pre-match duration and starts the tournament once the
            // connection is available, unless the tournament already started or the component was
            // destroyed in the meantime.
            WaitForSeconds wait = new WaitForSeconds(.5f);
            while (!CGMultiplayerManager.pIsConnected || !pAllPlayersJoined)
            {
                yield return wait;
            }
            Log("All players joined, starting tournament");
            yield return new WaitForSeconds(mArena._PreMatchDuration);

            if (this != null && !pIsTournamentStarted)
            {
                StartCoroutine(WaitAndDoWhenConnectionIsAvailable(.5f, x => { StartTournament(); }));
            }
        }

        /// <summary>
        /// Called when the last seat is taken. Closing the room stops new joins, and the refresh
        /// sets the bot timer to 0 on a public master because the room is full.
        /// </summary>
        protected virtual void RoomFull()
        {
            CloseRoom();
            RefreshBotJoinTimer();
        }

        private bool pAllPlayersJoined
        {
            // True when PlayerManager holds exactly the arena's player count and none of those
            // players is still below InitCompleted.
            get { return PlayerManager.Players.Count == this.mArena._PlayersCount && PlayerManager.Players.Find(x => x.pStatus < Player.Status.InitCompleted) == null; }
        }

        private bool pIsTournamentStarted
        {
            // True once all players have joined and every one of them is at exactly
            // GamePlaySetupDone.
            get { return pAllPlayersJoined && PlayerManager.Players.FindAll(x => x.pStatus == Player.Status.GamePlaySetupDone).Count == mArena._PlayersCount; }
        }

        /// <summary>
        /// Discards the old matches, then creates one match per group for each stage, halving the
        /// group count by the per-match size each round. For example, 8 players at 2 per match
        /// create 4 matches for FindTournamentStage(8, 2), then 2 for (4, 2), then 1 for (2, 2): 7
        /// in all. A single-player arena creates one match and stops.
        /// </summary>
        private void CreateTournamentStageMatches()
        {
            for (int i = 0; i < mTournamentMatches.Count; i++)
            {
                mTournamentMatches[i].DeInit();
            }
            mTournamentMatches.Clear();

            int players_in_phase = mArena._PlayersCount / mArena._PlayersPerMatch;
            while (players_in_phase != 0)
            {
                int k = players_in_phase * mArena._PlayersPerMatch;
                TournamentStages t = PlayersCountInStages.FindTournamentStage(k, mArena._PlayersPerMatch);

                for (int j = 0; j < players_in_phase; j++)
                {
                    CreateStageMatch<CGKOTournamentStageMatch>(t, j + 1);
                }
                if (mArena._PlayersCount == 1)
                {
                    players_in_phase = 0;
                }
                else
                {
                    players_in_phase /= mArena._PlayersPerMatch;
                }
            }
        }

        /// <summary>
        /// Checks the count again before adding, because a human may have filled the seat during
        /// the countdown.
        /// </summary>
        private void CreateNewBotPlayer()
        {
            if (PlayerManager.Players.Count < mArena._PlayersCount)
            {
                PlayerManager.AddBot();
            }
            else
            {
                Log("Attempted to create a new bot while one more player joined");
            }
        }

        /// <summary>
        /// Hides the room from matchmaking and stops new joins. It does nothing when not in a room.
        /// </summary>
        private void CloseRoom()
        {
            if (CGMultiplayerManager.pIsInRoom)
            {
                PhotonNetwork.room.IsVisible = false;
                PhotonNetwork.room.IsOpen = false;
            }
        }

        /// <summary>
        /// Dispatches each stage match status change to its handler. Statuses without a case here,
        /// such as Waiting or Closed, are ignored.
        /// </summary>
        private void OnMatchStatusChanged(CGMatch match)
        {
            switch (match.GetStatus())
            {
                case CGMatch.Status.BeginningMatch:
                    PlayersEnteringGamePlay(match as CGKOTournamentStageMatch);
                    break;

                case CGMatch.Status.PlayersReadyForMatch:
                    PlayersReadyForMatch(match as CGKOTournamentStageMatch);
                    break;

                case CGMatch.Status.PlayersReadyToPlay:
                    PlayersReadyToPlay(match as CGKOTournamentStageMatch);
                    break;

                case CGMatch.Status.Started:
                    MatchStarted(match as CGKOTournamentStageMatch);
                    break;

                case CGMatch.Status.Aborted:
                    MatchAborted(match as CGKOTournamentStageMatch);
                    break;

                case CGMatch.Status.Ended:
                    MatchEnded(match as CGKOTournamentStageMatch);
                    break;

                case CGMatch.Status.Tied:
                    MatchTied(match as CGKOTournamentStageMatch);
                    break;
            }
        }

        private void OnAssigningGroupIdForPlayer(CGKOTournamentPlayer player)
        {
            // Before the tournament starts, or when the player has no stage, the first stage is
            // derived from the arena's player and per-match counts. Otherwise the target is the
            // stage one below the player's current one in the TournamentStages enum.
            TournamentStages stage = player.pCurrentStage == TournamentStages.None || mHasTournamentStarted == false ? PlayersCountInStages.FindTournamentStage(mArena._PlayersCount, mArena._PlayersPerMatch) : player.pCurrentStage - 1;
            AddPlayersToMatch(player, stage);
        }

        //------------------------------------------------------------
        #region Private Functions

        private IEnumerator JoinTournament()
        {
            // Room requests are only sent from the lobby, so this waits until the multiplayer
            // manager reports being in it.
            yield return new WaitUntil(() => CGMultiplayerManager.mIsInLobby);
            mHasTournamentStarted = false;

            if (string.IsNullOrEmpty(mPrivateTournamentName))
            {
                // Picks the player's medal bracket from comma-separated min-max pairs. With the
                // default rule and 50 medals, the loop skips 0-30 and stops at 31-70. With more
                // medals than any range, the last parsed pair (71-150) is kept.
                string medalsRule = GameDataConfig.GetString("MatchMakingMedalsRule", "0-30,31-70,71-150");
                string[] rule = medalsRule.Split(',');
                int minSkillLevel = 0;
                int maxSkillLevel = 0;
                for (int i = 0; i < rule.Length; i++)
                {
                    string[] limits = rule[i].Split('-');
                    int.TryParse(limits[0], out minSkillLevel);
                    int.TryParse(limits[1], out maxSkillLevel);

                    if (UserData.pInstance.CurrentMedals >= minSkillLevel && UserData.pInstance.CurrentMedals <= maxSkillLevel)
                    {
                        break;
                    }
                }

                // Room properties used to match players of the same layout and medal bracket:
                // group count per stage, players per match, the bracket bounds and the arena id.
                // The room's maximum size is the arena's player count.
                Dictionary<string, System.Object> hash = new Dictionary<string, System.Object>()
                {
                    { "TR", mArena._PlayersCount / mArena._PlayersPerMatch },
                    { "PPM", mArena._PlayersPerMatch },
                    { "MNSL", minSkillLevel },
                    { "MXSL", maxSkillLevel },
                    { "SI", mArena._Id }
                };
                CGMultiplayerManager.JoinOrCreateRoom(hash, mArena._PlayersCount, true, true);
                // Stops any start countdown left from a previous room before matching into a new
                // one.
                StopCoroutine("WaitAndStartTournament");
            }
            else
            {
                CGMultiplayerManager.JoinPrivateRoom(mPrivateTournamentName);
            }
            // Listens for JoinRoomFailed so the retry or error handling in OnNetworkEvenCallback
            // runs. The first-time flag lets OnJoinedRoom, OnInternetStateChange and
            // OnApplicationFocus recognise this attempt.
            CGMultiplayerManager.OnNetworkEventCall += OnNetworkEvenCallback;
            mIsJoiningRoomFirstTime = true;
        }

        private IEnumerator CreateTournament(bool online)
        {
            yield return new WaitUntil(() => CGMultiplayerManager.mIsInLobby);
            mHasTournamentStarted = false;
            if (string.IsNullOrEmpty(mPrivateTournamentName) == false)
            {
                Dictionary<string, System.Object> hash = new Dictionary<string, System.Object>()
                {
                    { "PRN", mArena._Name }
                };
                // An online private room is created with a wait of -1. An offline one uses the
                // configured TTL in milliseconds, 25000 by default.
                int maxWaitTime = online ? -1 : GameDataConfig.GetInt(GDATACFG_KEY_PVT_PLAYER_TTL, 25000);
                CGMultiplayerManager.CreatePrivateRoom(mPrivateTournamentName, hash, mExpectedUserIds, maxWaitTime);

                mIsJoiningRoomFirstTime = true;
                if (online)
                {
                    CGMultiplayerManager.OnNetworkEventCall += OnNetworkEvenCallback;
                }
            }
        }

        /// <summary>
        /// Handles only JoinRoomFailed, and unsubscribes first, because each JoinTournament retry
        /// subscribes again.
        /// </summary>
        private void OnNetworkEvenCallback(CGNetworkEventCode inEventCode, params object[] eventObjects)
        {
            if (inEventCode == CGNetworkEventCode.JoinRoomFailed)
            {
                CGMultiplayerManager.OnNetworkEventCall -= OnNetworkEvenCallback;
                bool localMatchIsValid = mLocalMatch != null;
                // A public room that never filled up to the tournament's player count is treated as
                // incomplete, and the stake is refunded before the rejoin.
                bool isIncompleteMatch = PlayerManager.Players.Count != mArena._PlayersCount && !pIsPrivateTournament;
                // A public tournament retries when there is no local match, when its room never
                // filled (refunding the bet first), or when the local match has not yet ended.
                // Failing after the local match ended, or in a private tournament, shows the
                // matchmaking error instead.
                if (!pIsPrivateTournament)
                {
                    if (localMatchIsValid == false)
                    {
                        JoinTournament(mArena);
                    }
                    else if (isIncompleteMatch)
                    {
                        UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency, this.mArena._BetAmount);
                        JoinTournament(mArena);
                    }
                    else if (mLocalMatch.GetStatus() < CGMatch.Status.Ended)
                    {
                        JoinTournament(mArena);
                    }
                    else
                    {
                        ErrorFailingToJoinRoom();
                    }
                }
                else
                {
                    ErrorFailingToJoinRoom();
                }
            }
        }

        /// <summary>
        /// Returns the first match for the given stage and group, or null when none exists.
        /// </summary>
        private CGKOTournamentStageMatch GetStageMatchForGroup(TournamentStages inStage, int groupId)
        {
            Log("Getting stage match for group id" + groupId + "\t" + inStage);
            return mTournamentMatches.Find(match => match.pStage == inStage && match.pGroupId == groupId);
        }

        #endregion Private Functions

        /// <summary>
        /// Regaining the internet while a join is still pending abandons the join, returning to the
        /// main menu with the matchmaking error.
        /// </summary>
        private void OnInternetStateChange(ConnectivityMonitor.Status status)
        {
            if(status == ConnectivityMonitor.Status.Online && mIsJoiningRoomFirstTime)
            {
                ErrorFailingToJoinRoom();
            }
        }

        void OnApplicationFocus(bool hasFocus)
        {
            // After app comes to foreground and Photon connection timesout, fail to join room, on return to foreground
            if(hasFocus && mIsJoiningRoomFirstTime)
            {
                ErrorFailingToJoinRoom();
            }
        }

        /// <summary>
        /// Switches the app state to MainMenu and shows a popup with the localized matchmaking
        /// error title and message and an OK button.
        /// </summary>
        protected virtual void ErrorFailingToJoinRoom()
        {
            DalvarenFSM.pInstance.ChangeState("MainMenu");
            PopupData inPopupData = new PopupData();
            inPopupData.title = Localization.Get("error_match_making_title");
            inPopupData.message = Localization.Get("error_match_making_msg");
            inPopupData.showOk = true;
            Singleton<GuiManager>.Instance.popupPanel.ShowPanel(inPopupData, true);
        }

        /// <summary>
        /// Waits until every player in the local match is reachable (AppStatus None), then calls
        /// function with parameters. When the local match has tied players, only those are checked.
        /// Requires a local match, and it reads the player list once at the start.
        /// </summary>
        protected IEnumerator WaitAndDoWhenAllPlayersInMatchAreReachable(float updateEvery, System.Action<System.Object[]> function, params System.Object[] parameters)
        {
            WaitForSeconds wait = new WaitForSeconds(updateEvery);

            // The extra half-second delay is decided before waiting. It applies only if the client
            // was offline, disconnected or out of a room when the coroutine began.
            float sync_delay = ConnectivityMonitor.pIsInternetAvailable && CGMultiplayerManager.pIsConnected && CGMultiplayerManager.pIsInRoom ? 0f : 0.5f;

            List<Player> tiedPlayers = mLocalMatch.GetTiedPlayersInMatch<Player>();

            List<Player> players_in_match = tiedPlayers.Count == 0 ? mLocalMatch.GetPlayersInMatch<Player>() : tiedPlayers;

            while (players_in_match.FindAll(x => x.pAppStatus == Player.AppStatus.None).Count != players_in_match.Count)
            {
                yield return wait;
            }

            if (sync_delay > 0f)
            {
                yield return new WaitForSeconds(sync_delay);
            }

            // Skips the callback if the component was destroyed while waiting.
            if (this != null && function != null)
            {
                function(parameters);
            }
        }

        /// <summary>
        /// Polls every updateEvery seconds until the client has internet, a Photon connection and a
        /// room, then calls function with parameters. It adds a half-second pause if any of those
        /// was missing when the coroutine began.
        /// </summary>
        protected IEnumerator WaitAndDoWhenConnectionIsAvailable(float updateEvery, System.Action<System.Object[]> function, params System.Object[] parameters)
        {
            WaitForSeconds wait = new WaitForSeconds(updateEvery);

            float sync_delay = ConnectivityMonitor.pIsInternetAvailable && CGMultiplayerManager.pIsConnected && CGMultiplayerManager.pIsInRoom ? 0f : 0.5f;

            while (!ConnectivityMonitor.pIsInternetAvailable || !CGMultiplayerManager.pIsConnected || !CGMultiplayerManager.pIsInRoom)
            {
                yield return wait;
            }

            if (sync_delay > 0f)
            {
                yield return new WaitForSeconds(sync_delay);
            }

            if (this != null && function != null)
            {
                function(parameters);
            }
        }

        /// <summary>
        /// Prints out a debug message if logging is enabled.
        /// </summary>
        private void Log(string message)
        {
            // Routed through the KOTournament debug mask at low priority, so these messages can be
            // filtered apart from other systems.
            CGDebug.Log(LogPrefix + message, CGDebug.Mask.KOTournament, CGDebug.Priority.Low);
        }

        /// <summary>
        /// Prints out a debug error messages
        /// </summary>
        /// 
        private void LogError(string message)
        {
            // Errors bypass the debug mask and always go to Unity's error log.
            Debug.LogError(LogPrefix + message);
        }

    }
}
