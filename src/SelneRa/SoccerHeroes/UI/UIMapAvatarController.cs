/*
 * Keeps one player avatar and a list of friend avatars on the map, and creates each from a prefab
 * the first time it is needed. SetPlayer and SetFriend reuse an existing avatar when there is one.
 * Otherwise they ask ResourceManager to load the prefab and pass the slot, user id and show flag
 * as an object array, which the load callback unpacks in the same order after instantiating.
 * Friends are matched by user id, so a second call with the same id moves the existing avatar.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SelneRa.SoccerHeroes.UI
{
    public class UIMapAvatarController : MonoBehaviour
    {
	#region RESOURCES
        public const string PfRes_PlayerAvatar = "uimapavatar.unity3d/Pf-AvatarPlayer";
        public const string PfRes_FriendAvatar = "uimapavatar.unity3d/Pf-AvatarFriend";
	#endregion


        #region PROPERTIES
        private static UIMapAvatarController mInstance;
        /// <summary>
        /// Found with FindObjectOfType on first use and then cached; it logs an error and returns
        /// null when none exists in the scene.
        /// </summary>
        public static UIMapAvatarController pInstance
        {
            get
            {
                if (mInstance == null)
                    mInstance = FindObjectOfType<UIMapAvatarController>();

                if(mInstance == null)
				{
					CGDebug.LogError("ERROR!! UIMapAvatarController not found in scene");
				}

                return mInstance;
            }
        }

		UIPlayerAvatar mPlayer;
		public static UIPlayerAvatar	pPlayer	{ get { return pInstance.mPlayer; } }

		List<UIFriendAvatar>	mFriends = new List<UIFriendAvatar>();
        #endregion


        //PRIVATE
        void OnDestroy()
        {
            // Clears the cached avatar references when the controller is destroyed; the avatar
            // objects themselves are not destroyed here.
            mPlayer = null;
            mFriends.Clear();
        }


		//PUBLIC METHODS
		public static void	SetPlayer(MapSlot slot, bool show=true)
			{
				string userID = UserData.GetPlayerID();

				if (pInstance.mPlayer == null )
					{
						object[] paramObj = new object[] { slot, userID, show };

						ResourceManager.Load( PfRes_PlayerAvatar, pInstance.OnPlayerAvatarPrefabLoaded,
						                      ResourceManager.ResourceType.Object, paramObj );
					}
					else
					{
						pInstance.mPlayer.Set( slot, userID, show );
					}
			}

		public static void	SetFriend( MapSlot slot, string userID)
			{
				UIFriendAvatar friend  = pInstance.mFriends.Find( x=> (x.pUserID == userID) );
				
				if (friend == null )
					{
						object[] paramObj = new object[] { slot, userID };

						ResourceManager.Load( PfRes_FriendAvatar,  pInstance.OnFriendAvatarPrefabLoaded,
										      ResourceManager.ResourceType.Object, paramObj );
					}
					else
					{
						friend.Set( slot, userID );
					}
			}


		//PRIVATE
		void OnPlayerAvatarPrefabLoaded(ResourceEvent Events, string  Url, object inObj, object  Data)
		{
			switch(Events)
			{
				case ResourceEvent.COMPLETE:
					{
						GameObject go = (GameObject)Object.Instantiate( (GameObject)inObj );
						mPlayer = go.GetComponent<UIPlayerAvatar>();

						// The array order here must match the paramObj built in SetPlayer: slot,
						// user id, show.
						object[] paramObj = (object[])Data;
						MapSlot slot = paramObj[0] as MapSlot;
						string userID= paramObj[1] as string;
						bool show	 = (bool)paramObj[2];

						mPlayer.Set( slot, userID, show );
					} break;

				case ResourceEvent.ERROR:
					{
						CGDebug.LogError( string.Format("UIMapAvatarController: Error loading prefab {0}",Url) );
					} break;
			}
		}

		void OnFriendAvatarPrefabLoaded(ResourceEvent Events, string  Url, object inObj, object  Data)
		{
			switch(Events)
			{
				case ResourceEvent.COMPLETE:
					{
						GameObject go = (GameObject)Object.Instantiate( (GameObject)inObj );
						UIFriendAvatar friend = go.GetComponent<UIFriendAvatar>();

						object[] paramObj = (object[])Data;
						MapSlot slot = paramObj[0] as MapSlot;
						string userID= paramObj[1] as string;

						// Registered in mFriends so a later SetFriend with this user id reuses the
						// avatar instead of loading the prefab again.
						mFriends.Add( friend );

						friend.Set( slot, userID );
					} break;
					case ResourceEvent.ERROR:
					{
						CGDebug.LogError( string.Format("UIMapAvatarController: Error loading prefab {0}",Url) );
					} break;
			}
		}
	}
}
