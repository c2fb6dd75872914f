/*
 * Shows the player's stored name on an optional label and sets the profile picture's user id from
 * stored player data before the base picture component starts. If Facebook is not logged in at
 * start, it subscribes to the Facebook manager's user-data and picture events. These refresh the
 * name and set the texture when they fire, and OnDestroy removes both handlers.
 */
using UnityEngine;

using SelneRa;

namespace SelneRa.UI
{
    /// <summary>
    /// Attach it to gameobject with ui texture to display fb profile picture
    /// </summary>
    public class UserFBData : UIProfilePicture2D 
    {
        public UILabel _Name;

        protected override void Start()
        {
            if (_Name != null)
            {
                _Name.text = UserData.GetName();
            }

            // UserID is set before base.Start() runs, so it is already in place when the base
            // start logic executes.
            UserID = UserData.GetPlayerID();
            if (!SelneRa.Facebook.FacebookManager.pIsLoggedIn)
            {
                SelneRa.Facebook.FacebookManager.Instance.OnGetUserData += OnGetUserData;
                SelneRa.Facebook.FacebookManager.Instance.OnUserPictureLoaded += OnUserPicLoaded;
            }

            base.Start();
        }


        private void OnUserPicLoaded(Texture inTex)
        {
            SetTexture(inTex);
        }

        private void OnGetUserData(SelneRa.Facebook.User user)
        {
            if (user != null)
            {
                if (_Name != null)
                {
                    // The name is read again from UserData, not from the user argument; the
                    // argument only decides whether to refresh.
                    _Name.text = UserData.GetName();
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Removal runs even if Start never subscribed; removing a handler that is not attached
            // does nothing.
            SelneRa.Facebook.FacebookManager.Instance.OnGetUserData -= OnGetUserData;
            SelneRa.Facebook.FacebookManager.Instance.OnUserPictureLoaded -= OnUserPicLoaded;

        }
    }
}
