/*
 * Photon-backed player that keeps its shared state in room properties, prefixed per player, so
 * every client reads the same values. Identity comes from the attached CGPhotonView: ID is its
 * view id, and GetPhotonID is its owner's actor number. Init decides whether the player is local,
 * publishes the local profile and, on the master, starts the out-of-focus countdown for a player
 * Photon marks inactive. A timed-out or leaving player is set to Disconnected, and a buffered RPC
 * tells every client to mark it Exited and notify PlayerManager.
 */
#region References

using System;
using System.Collections.Generic;
using System.Linq;
using SelneRa.Networking;
using Photon;
using UnityEngine;
using static SelneRa.Gameplay.Player;

#endregion

namespace SelneRa.Gameplay
{
    public class CGPhotonPlayer : Player
    {
        #region Variables (Public)
        public const string PROPKEY_BuddyCode = "BCD";
        public const string PROPKEY_CountryName = "CNK";
        public const string PROPPREFIX_PlayerData = "PDATA";
        #endregion Variables (Public)

        #region Implementation (Public)

        /// <summary>
        /// Casts every managed player, so it throws if any entry is not a CGPhotonPlayer; each call
        /// builds a new list.
        /// </summary>
        public static List<CGPhotonPlayer> Players
        {
            get
            {
                return PlayerManager.Players.Cast<CGPhotonPlayer>().ToList();
            }
        }

        public static CGPhotonPlayer LocalPlayer
        {
            get
            {
                return GetLocalPlayer<CGPhotonPlayer>();
            }
        }

        #region Getters

        /// <summary>
        /// Matches on the owner actor number, not on ID, which is the view id.
        /// </summary>
        public static CGPhotonPlayer GetPlayerWithPhotonID(int id)
        {
            return Players.FirstOrDefault(p => p.GetPhotonID() == id);
        }

        #endregion Getters
        #endregion Implementation (Public)

        #region Variables (Implementation)

        bool mIsLocal;
        CGPhotonView mPhotonView;
        const string LogPrefix = "CGPhotonPlayer";
        /// <summary>
        /// -1 means not yet read from the view; ID fills it on first access once a view is present.
        /// </summary>
        int mID = -1;
        #endregion Variables (Implementation)

        #region Properties (Implementation)
        public override int ID
        {
            get
            {
                if (mID == -1 && pPhotonView != null)
                {
                    mID = pPhotonView.viewID;
                }
                return mID;
            }

            // The id always follows the view, so setting it only logs an error and changes
            // nothing.
            protected set
            {
                CGDebug.LogError("Not Allowed to set photon id manually", CGDebug.Mask.None, CGDebug.Priority.High);
            }
        }

        public override bool IsLocal
        {
            get
            {
                return mIsLocal;
            }
        }

        public override bool IsMaster
        {
            get
            {
                return CGMultiplayerManager.pMasterID == ID;
            }
        }

        public string BuddyCode
        {
            get
            {
                return GetProperty<string>(PROPKEY_BuddyCode);
            }
            set
            {
                SetProperty(PROPKEY_BuddyCode, value);
            }
        }

        public string CountryID
        {
            get
            {
                return GetProperty<string>(PROPKEY_CountryName);
            }
            protected set
            {
                SetProperty(PROPKEY_CountryName, value);
            }
        }

        public override string NickName
        {
            get
            {
                return "-";
            }
        }

        public override AppStatus pAppStatus
        {
            get
            {
                if (IsLocal)
                {
                    // For the local player, losing the internet, the server connection or the room
                    // makes it read as OutOfFocus without writing the shared property.
                    if (!ConnectivityMonitor.pIsInternetAvailable || !CGMultiplayerManager.pIsConnected || !CGMultiplayerManager.pIsInRoom)
                    {
                        return AppStatus.OutOfFocus; //stall without networking
                    }
                }
                return base.pAppStatus;
            }
            set
            {
                base.pAppStatus = value;
            }
        }

        #endregion Properties (Implementation)

        #region Methods (Implementation)

        #region Getters
        public override void Init()
        {
            base.Init();
            // Only a view owned by this client that is not a scene view counts as local; this is
            // computed once, here.
            mIsLocal = pPhotonView != null && !pPhotonView.isSceneView && pPhotonView.owner == PhotonNetwork.player;
            if (IsLocal)
            {
                Name = UserData.GetName();
                UserID = UserData.GetPlayerID();
                CountryID = UserData.pInstance.Country;
                BuddyCode = UserData.pInstance.BuddyCode;
            }
            // Only advances from Initialising, so running Init again never moves a later status
            // back.
            if (pStatus == Status.Initialising)
            {
                pStatus = Status.InitCompleted;
            }
            var photonPlayer = Array.Find(PhotonNetwork.otherPlayers, x => x.ID == GetPhotonID());
            var isServerInactive = photonPlayer == null ? false : photonPlayer.IsInactive;

            // Only the master starts the countdown, at the current room time, for a player Photon
            // still lists but marks inactive; a player with no matching actor counts as active.
            if (CGMultiplayerManager.pIsMaster && isServerInactive)
            {
                pAppStatus = AppStatus.OutOfFocus;
                StartOutOfFocusSimulation(CGMultiplayerManager.pRoomTime);
            }
        }

        public void DisconnectPermanently()
        {
            // Only the master or the player itself may declare the disconnect; the RPC is buffered
            // so clients joining later also receive it.
            if (CGMultiplayerManager.pIsMaster || IsLocal)
            {
                pAppStatus = Player.AppStatus.Disconnected;
                FireRPC(nameof(RPCPlayerDisconnectedPermenantly), PhotonTargets.AllBufferedViaServer);
            }
        }

        public int GetPhotonID()
        {
            return pPhotonView == null ? -1 : pPhotonView.ownerId;
        }

        public override T GetProperty<T>(string key, T defaultvalue)
        {
            key = GetFormattedKey(key);
            return CGMultiplayerManager.GetRoomProperty<T>(key, defaultvalue);
        }

        public override void SetProperty(string key, object value)
        {
            key = GetFormattedKey(key);
            CGMultiplayerManager.SetRoomProperty(key, value);
        }

        protected CGPhotonView pPhotonView
        {
            get
            {
                // Cached after the first lookup; if no CGPhotonView is present, ID and GetPhotonID
                // stay -1.
                if (mPhotonView == null)
                {
                    mPhotonView = GetComponent<CGPhotonView>();
                }
                return mPhotonView;
            }
        }
        #endregion Getters
        #endregion Methods (Implementation)

        #region Implementation (Callbacks/Virtuals)

        /// <summary>
        /// Only moves forward: a player already Exited, Ended or later keeps that status.
        /// </summary>
        protected override void OnPlayerDisconnectedPermanently()
        {
            if (pStatus < Status.Exited)
            {
                pStatus = Player.Status.Exited;
            }
        }

        protected override void OnOutOfFocusTimedOut()
        {
            DisconnectPermanently();
        }

        protected override void SetScore(int score)
        {
            // Only the owner of the view writes the score, so each score has a single writer.
            if (pPhotonView.isMine)
            {
                base.SetScore(score);
            }
        }

        protected override void UniversalLog(string message, CGDebug.Mask mask = CGDebug.Mask.Gameplay, string prefix = "CGPhotonPlayer")
        {
            CGMultiplayerManager.UniversalLog(message, mask, prefix);
        }

        protected override void MasterSimulationLog(string message, string prefix = "CGPhotonPlayer")
        {
            CGMultiplayerManager.MasterLog("[Simulation] " + message, prefix);
        }
        #endregion Implementation (Callbacks/Virtuals)

        #region Implementation (RPCs)

        #region RPCs

        [PunRPC]
        public void RPCPlayerDisconnectedPermenantly()
        {
            // Runs on every client, setting the status to Exited before PlayerManager raises its
            // disconnect event.
            OnPlayerDisconnectedPermanently();
            PlayerManager.pInstance.FCALLPlayerDisconnectedPermanently(this);
        }
        #endregion
        #endregion Implementation (RPCs)

        #region Implementation (Private)

        void FireRPC(string method, PhotonTargets target = PhotonTargets.AllBufferedViaServer, params object[] parameters)
        {
            // Without a connection the RPC is logged and dropped, not queued.
            if (!CGMultiplayerManager.pIsConnected)
            {
                LogError($"Not connected to server, ignoring RPC for \"{method}\"");
                return;
            }
            if (pPhotonView != null)
            {
                pPhotonView.RPC(method, target, parameters);
            }
            else
            {
                LogError("PhotonView null", LogPrefix);
            }
        }

        string GetFormattedKey(string key)
        {
            // Example: ID 7 and key "scr" give "PDATA0007scr", so the same key for different
            // players never collides in the room.
            return PROPPREFIX_PlayerData + ID.ToString("0000") + key;
        }

        public override string ToString()
        {
            return $"PHTN_ID: {GetPhotonID()}" + " " + base.ToString();
        }
        #endregion Implementation (Private)
    }
}
