/*
 * One menu row that holds up to two invite entries, which share a checkbox and a selection
 * callback.
 */
using SelneRa;
using SelneRa.Facebook;
using System;
using UnityEngine;

public class GiftsInviteItem : MonoBehaviour
{
	public System.Collections.Generic.List<InviteFriendItem> _InviteItems;

	public void Init(User inItem1, bool inChecked1, User inItem2, bool inChecked2, UICheckbox checkBox, System.Action<User, bool> inCallback)
	{
		if (_InviteItems != null)
		{
			// The first entry gets inItem1 and the second gets inItem2; entries beyond two are
			// left untouched.
			if (_InviteItems.Count > 0)
			{
				_InviteItems[0].Init(inItem1, inChecked1, checkBox, inCallback);
			}

			if (_InviteItems.Count > 1)
			{
				_InviteItems[1].Init(inItem2, inChecked2, checkBox, inCallback);
			}
		}
	}

	public void Reset()
	{
		if (_InviteItems != null)
		{
			foreach (InviteFriendItem i in _InviteItems)
			{
				i.Reset();
			}
		}
	}
}
