// Stand-in for NGUI: UIProgressBar holds a value clamped to 0..1 (or steps) and raises onChange when it changes.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// With steps, the value rounds to the nearest step. A real change fills a UISprite foreground and
/// runs onChange without re-entry.
/// </summary>
public class UIProgressBar : MonoBehaviour
{
	public static UIProgressBar current;

	public UIWidget foregroundWidget;
	public int numberOfSteps = 0;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected float mValue = 1f;

	public float value
	{
		get
		{
			if (numberOfSteps > 1)
				return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
			return mValue;
		}
		set
		{
			float before = this.value;
			mValue = Mathf.Clamp01(value);
			float after = this.value;
			if (before == after)
				return;
			ForceUpdate();
			if (current == null)
			{
				current = this;
				try
				{
					EventDelegate.Execute(onChange);
				}
				finally
				{
					current = null;
				}
			}
		}
	}

	public void ForceUpdate()
	{
		UISprite sprite = foregroundWidget as UISprite;
		if (sprite != null)
			sprite.fillAmount = value;
	}
}
