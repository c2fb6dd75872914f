using UnityEngine;

namespace SelneRa.UI
{
	/// <summary>
	/// Profile picture drawn by the NGUI UITexture on the same object. The texture the widget held
	/// when it woke is its default picture, shown again when SetTexture gets null.
	/// </summary>
	[RequireComponent(typeof(UITexture))]
	public class UIProfilePicture2D : UIProfilePictureBase
	{
		private UITexture mTexture;
		private Texture mDefaultTexture;
		private bool mHasDefault;

		private UITexture pUITexture
		{
			get
			{
				if (mTexture == null)
				{
					mTexture = GetComponent<UITexture>();
					if (mTexture != null && !mHasDefault)
					{
						mHasDefault = true;
						mDefaultTexture = mTexture.mainTexture;
					}
				}
				return mTexture;
			}
		}

		protected virtual void Awake()
		{
			UITexture texture = pUITexture;
		}

		public override void SetTexture(Texture inTexture)
		{
			UITexture texture = pUITexture;
			if (texture != null)
			{
				texture.mainTexture = inTexture != null ? inTexture : mDefaultTexture;
			}
		}
	}
}
