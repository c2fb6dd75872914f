/*
 * Keeps the static list of players and creates one player object per client, plus bots, on every
 * client. Init, once in a room, creates the manager object, gives it a fixed PhotonView, clears
 * old players and allocates a view id for the local player. A buffered RPC then has each client
 * build a child object with a CGPhotonView of that id. OnInstantiate attaches the player
 * component, initialises it, lists it and raises OnPlayerInstantiatedInNetwork. Permanent
 * disconnects arrive from the player's RPC and are passed on to an event and an overridable hook.
 */
#region References

using SelneRa.Networking;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
#endregion

namespace SelneRa.Gameplay
{
    public class PlayerManager : Photon.PunBehaviour
    {
        #region Constructors

        #endregion Constructors

        #region Variables (Public)

        public static bool pIsReady
        {
            get
            {
                return mInstance != null;
            }
        }

        /// <summary>
        /// Returns a copy, so callers may change it, and players can be removed while iterating the
        /// copy.
        /// </summary>
        public static List<Player> Players
        {
            get
            {
                return new List<Player>(mPlayers);
            }
        }

        #endregion Variables (Public)


        #region Implementation (Public)

        #region Getters

        public static void Init<T>()
            where T : PlayerManager
        {
            if (!PhotonNetwork.inRoom)
            {
                LogError("Failed to initialise, not in room", LogPrefix);
                return;
            }

            // The manager component is the type argument, so a subclass can decide which player
            // components are created; an existing manager is reused even if T differs.
            if (mInstance == null)
            {
                var go = new GameObject(LogPrefix);
                mInstance = go.AddComponent<T>();
            }

            pInstance.ImplInit<T>();
        }

        public static void DeInit()
        {
            if (pInstance != null)
            {
                pInstance.ImplDeInit();
            }
        }

        public static void Reset()
        {
            if (pInstance != null)
            {
                pInstance.ImplReset();
            }
        }

        /// <summary>
        /// Destroys the player's object and drops it from the list; requires an initialised
        /// manager.
        /// </summary>
        public static void Remove(Player player)
        {
            pInstance.ImplRemove(player);
        }

        public static void AddBot()
        {
            pInstance.ImplAddBot();
        }

        #endregion Getters
        #endregion Implementation (Public)

        const string LogPrefix = "PlayerManager";

        #region Variables (Events)

        public static Action<Player> OnPlayerInstantiatedInNetwork;
        public static Action<Player> OnPlayerDisconnectingPermanently;
        #endregion Variables (Events)

        #region Implementation (Callbacks/Virtuals)
        protected virtual void OnInstantiate(GameObject playerGO, int viewID, bool isBot)
        {
            // The base attaches a plain Player; subclasses override this to pick the component
            // type.
            InitialiseNetworkInstanceAs<Player>(playerGO);
        }

        protected virtual void OnPlayerDisconnectedPermanently(Player p)
        {

        }

        #endregion Implementation (Callbacks/Virtuals)

        #region Implementation (Protected)

        protected T InitialiseNetworkInstanceAs<T>(GameObject go)
            where T : Player, new()
        {
            var player = go.AddComponent<T>();
            // Init runs before the player is listed and announced, so listeners always see an
            // initialised player.
            player.Init();
            mPlayers.Add(player);
            OnPlayerInstantiatedInNetwork?.Invoke(player);
            return player;
        }

        #endregion Implementation(Protected)

        public static PlayerManager pInstance
        {
            get
            {
                if (mInstance == null)
                {
                    Debug.LogError($"{LogPrefix} Log: Not initialised, instance null");
                }
                return mInstance;
            }
        }

        void ImplInit<T>()
            where T : PlayerManager
        {
            if (mView == null)
            {
                mView = gameObject.AddComponent<PhotonView>();
                // The same fixed id on every client lets the RPCs below reach each client's
                // manager, and the id is recorded as manually allocated.
                mView.viewID = 5000;
                PhotonNetwork.manuallyAllocatedViewIds.Add(mView.viewID);
            }

            // Resets before instantiating, so a re-init starts from an empty list.
            ImplReset();

            InstantiateLocalPlayer();
        }

        void ImplDeInit()
        {
            // Unity's null check is true once the object is destroyed, so a second DeInit does
            // nothing.
            if (this == null)
            {
                return;
            }

            ImplReset();
            Destroy(gameObject);
        }

        public void ImplRemove(Player player)
        {
            Log($"Removing Player: {player.Name} from list");
            Destroy(player.gameObject);
            if (!mPlayers.Remove(player))
            {
                LogError($"Player object not found", LogPrefix);
            }
        }

        void ImplReset()
        {
            // Remove shrinks the list each time, so this loop removes players front to back until
            // the list is empty.
            while (mPlayers.Count > 0)
            {
                Remove(mPlayers[0]);
            }
        }

        void ImplAddBot()
        {
            // Bots use scene view ids, while the local player uses an id owned by this client.
            var viewID = PhotonNetwork.AllocateSceneViewID();
            mView.RPC(nameof(RPCInstantiatePlayerOverNetwork), PhotonTargets.AllBufferedViaServer, viewID, true);
        }

        void InstantiateLocalPlayer()
        {
            var viewID = PhotonNetwork.AllocateViewID();
            mView.RPC(nameof(RPCInstantiatePlayerOverNetwork), PhotonTargets.AllBufferedViaServer, viewID, false);
        }

        void PlayerHasDisconnectedPermanently(Player player)
        {
            Log($"Player disconnected permanently: {player.Name}");
            OnPlayerDisconnectingPermanently?.Invoke(player);
            OnPlayerDisconnectedPermanently(player);
        }

        bool IsViewIDAlreadyAvailable(int viewId)
        {
            return mPlayers.Find(p => p.GetComponent<PhotonView>().viewID == viewId) != null;
        }

        #region RPCs

        [PunRPC]
        public void RPCInstantiatePlayerOverNetwork(int viewId, bool isBot)
        {
            // A MaxPlayers of 0 means no limit here; bots count toward the limit.
            if (PhotonNetwork.room.MaxPlayers > 0 && Players.Count == PhotonNetwork.room.MaxPlayers)
            {
                LogError($"Room is already full");
                return;
            }

            // Buffered RPCs are replayed to clients that join later, so a view id already present
            // is skipped rather than duplicated.
            if (IsViewIDAlreadyAvailable(viewId))
            {
                Log($"Player not instantiated for, isBot: {isBot} viewID: {viewId} since another instance is available");
                return;
            }
            Log($"Player instantiate, isBot: {isBot} viewID: {viewId}");
            var gameObj = new GameObject($"NetworkPlayer{viewId}");
            gameObj.transform.parent = gameObject.transform;

            var photonView = gameObj.AddComponent<CGPhotonView>();
            // Takeover lets another client claim ownership of the view.
            photonView.ownershipTransfer = OwnershipOption.Takeover;
            photonView.viewID = viewId;
            OnInstantiate(gameObj, photonView.viewID, isBot);
        }

        public void FCALLPlayerDisconnectedPermanently(Player player)
        {
            PlayerHasDisconnectedPermanently(player);
        }
        #endregion

        public static List<T> GetPlayersAs<T>()
            where T : Player
        {
            return Players.Cast<T>().ToList();
        }

        public static T GetMasterPlayer<T>()
            where T : Player
        {
            // Bots are excluded, so a bot never counts as master here.
            var player = Players.Find(x => !x.IsBot && x.IsMaster);
            return player != null ? player.GetAs<T>() : null;
        }

        public static T GetLocalPlayer<T>()
            where T : Player
        {
            // Null when no listed player is local, for example before the RPC has arrived.
            var player = Players.Find(x => x.IsLocal);
            return player != null ? player.GetAs<T>() : null;
        }

        public static Player Find(int ID)
        {
            return Players.Find(x => x.ID == ID);
        }

        public static T GetAs<T>(int ID)
            where T : Player
        {
            return GetAs<T>(Find(ID));
        }

        public static T GetAs<T>(Player player)
            where T : Player
        {
            return player.GetAs<T>();
        }

        protected static void LogError(string message, string prefix = "PlayerManager")
        {
            var log = LogFormatter(message, prefix);
            Debug.LogError(log);
        }

        protected static void Log(string message, CGDebug.Mask mask = CGDebug.Mask.Gameplay, string prefix = "PlayerManager")
        {
            var log = LogFormatter(message, prefix);
            CGDebug.Log(log, mask);
        }

        protected static void UniversalLog(string message, CGDebug.Mask mask = CGDebug.Mask.Gameplay, string prefix = "PlayerManager")
        {
            CGMultiplayerManager.UniversalLog(message, mask, prefix);
        }

        private static string LogFormatter(string message, string prefix)
        {
            return prefix + " Log: " + message;
        }

        private PhotonView mView;

        /// <summary>
        /// Static and shared across managers; emptied by ImplReset, which both Init and DeInit
        /// call.
        /// </summary>
        private static List<Player> mPlayers = new List<Player>();
        private static PlayerManager mInstance;
    }
}
