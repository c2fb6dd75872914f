// Stand-in for NGUI: UILabel holds its text and font size.
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField] protected string mText = "";
	[SerializeField] protected int mFontSize = 16;

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}

	public int fontSize
	{
		get { return mFontSize; }
		set { mFontSize = value; }
	}
}
