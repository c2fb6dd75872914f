// Stand-in for NGUI: UISprite holds the name of the atlas sprite it shows.
using UnityEngine;

public class UISprite : UIWidget
{
	[SerializeField] protected string mSpriteName = "";
	[SerializeField] protected float mFillAmount = 1f;

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value; }
	}

	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01(value); }
	}
}
