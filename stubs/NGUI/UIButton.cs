// Stand-in for NGUI: UIButton runs its onClick list when its object gets OnClick, unless it is disabled.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Colours go to the widget on tweenTarget or on this object. In this stub hover and pressed are
/// never applied, unlike NGUI, which tints the widget on hover and press. While current is set,
/// nested clicks are ignored.
/// </summary>
public class UIButton : MonoBehaviour
{
	public static UIButton current;

	public GameObject tweenTarget;
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;
	public List<EventDelegate> onClick = new List<EventDelegate>();

	[SerializeField] protected Color mDefaultColor = Color.white;
	[SerializeField] protected bool mIsEnabled = true;

	public Color defaultColor
	{
		get { return mDefaultColor; }
		set
		{
			mDefaultColor = value;
			if (isEnabled)
				ApplyColor(value);
		}
	}

	public bool isEnabled
	{
		get
		{
			if (!enabled)
				return false;
			Collider col = GetComponent<Collider>();
			return col != null ? col.enabled : mIsEnabled;
		}
		set
		{
			mIsEnabled = value;
			Collider col = GetComponent<Collider>();
			if (col != null)
				col.enabled = value;
			ApplyColor(value ? mDefaultColor : disabledColor);
		}
	}

	void ApplyColor(Color c)
	{
		GameObject target = tweenTarget != null ? tweenTarget : gameObject;
		UIWidget w = target.GetComponent<UIWidget>();
		if (w != null)
			w.color = c;
	}

	protected virtual void OnClick()
	{
		if (current == null && isEnabled)
		{
			current = this;
			try
			{
				EventDelegate.Execute(onClick);
			}
			finally
			{
				current = null;
			}
		}
	}
}
