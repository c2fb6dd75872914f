using System;
using UnityEngine;

/// <summary>
/// Types the text of the UILabel on the same object a few characters at a time. CacheText takes the
/// label's current text and empties the label; printing runs while the object is active and
/// _OnPrintingDone is raised when the whole text shows.
/// </summary>
[RequireComponent(typeof(UILabel))]
public class UITextPrinter : MonoBehaviour
{
	public float _CharactersPerSecond = 40f;

	public event Action _OnPrintingDone;

	private UILabel mLabel;
	private string mText;
	private float mPrinted;
	private bool mPrinting;

	public void CacheText()
	{
		if (mLabel == null)
		{
			mLabel = GetComponent<UILabel>();
		}
		mText = mLabel != null && mLabel.text != null ? mLabel.text : string.Empty;
		mPrinted = 0f;
		mPrinting = true;
		if (mLabel != null)
		{
			mLabel.text = string.Empty;
		}
	}

	private void Update()
	{
		if (!mPrinting)
		{
			return;
		}
		mPrinted += Time.deltaTime * _CharactersPerSecond;
		int count = Mathf.Min(mText.Length, Mathf.FloorToInt(mPrinted));
		count = SkipTag(count);
		mPrinted = Mathf.Max(mPrinted, count);
		if (mLabel != null)
		{
			mLabel.text = mText.Substring(0, count);
		}
		if (count >= mText.Length)
		{
			mPrinting = false;
			if (_OnPrintingDone != null)
			{
				_OnPrintingDone();
			}
		}
	}

	// An NGUI colour tag such as [ff0000] or [-] is shown whole, never cut in the middle.
	private int SkipTag(int inCount)
	{
		if (inCount == 0)
		{
			return 0;
		}
		int open = mText.LastIndexOf('[', inCount - 1);
		if (open >= 0 && open < inCount)
		{
			int close = mText.IndexOf(']', open);
			if (close >= inCount && close - open <= 8)
			{
				return close + 1;
			}
		}
		return inCount;
	}
}
