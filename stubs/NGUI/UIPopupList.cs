// Stand-in for NGUI: UIPopupList holds its items and the selected value and raises onChange when it changes.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour
{
	public static UIPopupList current;

	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected string mSelectedItem;

	public string value
	{
		get { return mSelectedItem; }
		set
		{
			if (mSelectedItem == value)
				return;
			mSelectedItem = value;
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

	public void Clear()
	{
		items.Clear();
	}
}
