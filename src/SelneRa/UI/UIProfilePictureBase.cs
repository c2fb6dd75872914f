using System;
using UnityEngine;

namespace SelneRa.UI
{
	/// <summary>
	/// A widget showing a player's picture. UserID is the id the player is known by: the local
	/// player's own ids show the local avatar picture, a Facebook id (all digits) loads the Facebook
	/// picture, and a guest id of another player keeps the default picture.
	/// </summary>
	public class UIProfilePictureBase : MonoBehaviour
	{
		/// <summary>
		/// Queries for Facebook profile pictures.
		/// </summary>
		public class Facebook
		{
			public enum PictureType
			{
				normal,
				large
			}

			public const string GraphURL = "https://graph.facebook.com/";

			/// <summary>
			/// The picture address of a Facebook user, e.g. "https://graph.facebook.com/123/picture?type=normal".
			/// Loading and unloading the same picture must use the same type.
			/// </summary>
			public static string GetQuery(string inUserID, PictureType inType = PictureType.normal)
			{
				return GraphURL + inUserID + "/picture?type=" + inType;
			}
		}

		/// <summary>
		/// Raised when a picture for UserID has been set.
		/// </summary>
		public event Action OnPicLoaded;

		public Facebook.PictureType _PictureType = Facebook.PictureType.normal;

		private string mUserID;
		private bool mStarted;
		private bool mDestroyed;

		public string UserID
		{
			get { return mUserID; }
			set
			{
				mUserID = value;
				// Pictures load from Start on, so an id set before Start is loaded once there.
				if (mStarted)
				{
					UpdatePicture();
				}
			}
		}

		protected virtual void Start()
		{
			mStarted = true;
			if (!string.IsNullOrEmpty(mUserID))
			{
				UpdatePicture();
			}
		}

		protected virtual void OnDestroy()
		{
			mDestroyed = true;
		}

		public void UpdatePicture()
		{
			string userID = mUserID;
			if (string.IsNullOrEmpty(userID))
			{
				return;
			}

			if (Utilities.IsLocalPlayerID(userID))
			{
				if (UserData.pPicture != null)
				{
					PictureLoaded(UserData.pPicture);
				}
			}
			else if (!Utilities.IsGuestUser(userID))
			{
				ResourceManager.LoadURL(Facebook.GetQuery(userID, _PictureType), OnPictureLoaded, ResourceManager.ResourceType.Texture, userID);
			}
		}

		public virtual void SetTexture(Texture inTexture)
		{
		}

		private void OnPictureLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
		{
			// A picture that arrives after the id changed or the widget went away is dropped.
			if (mDestroyed || (inUserData as string) != mUserID)
			{
				return;
			}

			if (inEvent == ResourceEvent.COMPLETE && inObject is Texture)
			{
				PictureLoaded((Texture)inObject);
			}
		}

		private void PictureLoaded(Texture inTexture)
		{
			SetTexture(inTexture);
			if (OnPicLoaded != null)
			{
				OnPicLoaded();
			}
		}
	}
}
