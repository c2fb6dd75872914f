// Stand-in for NGUI: UITexture holds the texture it shows.
using UnityEngine;

public class UITexture : UIWidget
{
	[SerializeField] protected Texture mTexture;

	public override Texture mainTexture
	{
		get { return mTexture; }
		set { mTexture = value; }
	}
}
