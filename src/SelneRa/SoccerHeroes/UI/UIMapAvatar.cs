/*
 * A base avatar that shows a profile picture for a user id and sits at the origin of a MapSlot.
 * Set stores the id in the profile picture, reparents the object only when the slot changes, and
 * then calls Show, which subclasses may override.
 */
using UnityEngine;

namespace SelneRa.SoccerHeroes.UI
{
    public class UIMapAvatar : MonoBehaviour
    {
        [SerializeField]
        private SelneRa.UI.UIProfilePictureBase mProfilePicture;

        MapSlot mSlot;
        public MapSlot pSlot
        {
            get { return mSlot; }
            private set
            {
                mSlot = value;
                // Reparenting and then zeroing the local position puts the avatar exactly on the
                // slot.
                gameObject.transform.parent = mSlot.transform;
                gameObject.transform.localPosition = Vector3.zero;
            }
        }

        public string pUserID
        {
            get { return mProfilePicture.UserID; }
            protected set { mProfilePicture.UserID = value; }
        }

        //Public Goods
        public void Set(MapSlot slot, string userID, bool show = true)
        {
            pUserID = userID;
            SetSlot(slot, show);
        }

        public virtual void Show(bool show)
        {
            gameObject.SetActive(show);
        }


        //PRIVATE METHODS
        private void SetSlot(MapSlot slot, bool show = true)
        {
            if (pSlot != slot)
                pSlot = slot;

            Show(show);
        }
    }
}
