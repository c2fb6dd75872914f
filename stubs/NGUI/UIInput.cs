// Stand-in for NGUI: UIInput holds the typed value, shows it on its label and raises onChange and onSubmit;
// a submit (the keyboard's Done) ends the field's selection.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public static UIInput current;

	public UILabel label;
	public int characterLimit = 0;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected string mValue = "";

	public string value
	{
		get { return mValue; }
		set
		{
			string v = value ?? "";
			if (characterLimit > 0 && v.Length > characterLimit)
				v = v.Substring(0, characterLimit);
			if (v == mValue)
				return;
			mValue = v;
			if (label != null)
				label.text = v;
			Raise(onChange);
		}
	}

	public void Submit()
	{
		Raise(onSubmit);
		if (UICamera.selectedObject == gameObject)
			UICamera.selectedObject = null;
	}

	void Raise(List<EventDelegate> list)
	{
		if (current != null)
			return;
		current = this;
		try
		{
			EventDelegate.Execute(list);
		}
		finally
		{
			current = null;
		}
	}
}
