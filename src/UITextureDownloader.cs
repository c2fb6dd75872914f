using SelneRa;
using UnityEngine;

/// <summary>
/// Shows a picture from a URL (or a Resources path) on the UITexture beside it; setting pUrl starts
/// the load, and only the last URL set is shown.
/// </summary>
public class UITextureDownloader : MonoBehaviour
{
	public UITexture _Texture;

	private string mUrl;

	public string pUrl
	{
		get
		{
			return mUrl;
		}
		set
		{
			mUrl = value;
			if (!string.IsNullOrEmpty(mUrl))
			{
				ResourceManager.LoadURL(mUrl, OnTextureLoaded, ResourceManager.ResourceType.Texture);
			}
		}
	}

	private void OnTextureLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
	{
		if (inEvent != ResourceEvent.COMPLETE || inURL != mUrl || this == null)
		{
			return;
		}
		Texture texture = inObject as Texture;
		UITexture target = (_Texture != null) ? _Texture : GetComponent<UITexture>();
		if (texture != null && target != null)
		{
			target.mainTexture = texture;
		}
	}
}
