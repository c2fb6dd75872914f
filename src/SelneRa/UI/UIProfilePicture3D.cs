using UnityEngine;

namespace SelneRa.UI
{
	/// <summary>
	/// Profile picture drawn on the material of the Renderer on the same object (e.g. a quad in a
	/// cutscene). The material's texture when it woke is the default, shown again when SetTexture gets null.
	/// </summary>
	public class UIProfilePicture3D : UIProfilePictureBase
	{
		private Renderer mRenderer;
		private Texture mDefaultTexture;

		protected virtual void Awake()
		{
			mRenderer = GetComponent<Renderer>();
			if (mRenderer != null && mRenderer.material != null)
			{
				mDefaultTexture = mRenderer.material.mainTexture;
			}
		}

		public override void SetTexture(Texture inTexture)
		{
			if (mRenderer == null)
			{
				Awake();
			}
			if (mRenderer == null)
			{
				return;
			}
			if (mRenderer.material == null)
			{
				mRenderer.material = new Material(Shader.Find("Unlit/Texture"));
			}
			mRenderer.material.mainTexture = inTexture != null ? inTexture : mDefaultTexture;
		}
	}
}
