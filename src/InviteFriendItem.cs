/*
 * Fills one list slot from a user, or hides the slot when the user is null. The slot keeps the
 * user and a callback until Reset clears them for reuse. The picture loads asynchronously and is
 * applied only if the slot still holds the same user. A tick change goes both to the callback and
 * to the nearest GiftsInviteMenu above the slot.
 */
using System;
using SelneRa;
using SelneRa.Facebook;
using UnityEngine;

/// <summary>
/// One Facebook friend slot in the invite list: name, picture and a checkbox. Ticking reports to
/// the menu above (GiftsInviteMenu).
/// </summary>
public class InviteFriendItem : MonoBehaviour
{
	public GameObject _Container;
	public UILabel _Name;
	public UITexture _Picture;
	public UICheckbox _CheckBox;
	public User mFacebookUser;

	private Action<User, bool> mCallback;

	public void Init(User inUser, bool inChecked, UICheckbox inSelectAll, Action<User, bool> inCallback)
	{
		mFacebookUser = inUser;
		mCallback = inCallback;
		if (_Container != null)
		{
			// A null user hides the slot and skips the rest, so a slot can stand empty.
			_Container.SetActive(inUser != null);
		}
		if (inUser == null)
		{
			return;
		}
		if (_Name != null)
		{
			_Name.text = inUser.FirstName;
		}
		if (_CheckBox != null)
		{
			// A ticked select-all checkbox ticks every newly filled slot, even when inChecked is
			// false.
			_CheckBox.isChecked = inChecked || (inSelectAll != null && inSelectAll.isChecked);
		}
		if (_Picture != null && !string.IsNullOrEmpty(inUser.UrlToPicture))
		{
			// The user is passed as user data so that OnPicLoaded can tell which user the load was
			// for.
			ResourceManager.LoadURL(inUser.UrlToPicture, OnPicLoaded, ResourceManager.ResourceType.Texture, inUser);
		}
	}

	public void Reset()
	{
		mFacebookUser = null;
		mCallback = null;
		if (_Picture != null)
		{
			_Picture.mainTexture = null;
		}
		if (_CheckBox != null)
		{
			_CheckBox.isChecked = false;
		}
		if (_Container != null)
		{
			_Container.SetActive(false);
		}
	}

	/// <summary>
	/// Wired to the checkbox's change event.
	/// </summary>
	public void OnCheckChanged()
	{
		// Reset clears the user before unticking, so a change reported for that untick stops here.
		if (mFacebookUser == null || _CheckBox == null)
		{
			return;
		}
		if (mCallback != null)
		{
			mCallback(mFacebookUser, _CheckBox.isChecked);
		}
		GiftsInviteMenu menu = GetComponentInParent<GiftsInviteMenu>();
		if (menu != null)
		{
			menu.HandelOnItemSelected(this, _CheckBox.isChecked);
		}
	}

	private void OnPicLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
	{
		// Comparing the user data with the current user drops a picture that arrives after the
		// slot was reset or refilled with another user.
		if (inEvent == ResourceEvent.COMPLETE && inUserData == mFacebookUser && _Picture != null)
		{
			Texture texture = inObject as Texture;
			if (texture != null)
			{
				_Picture.mainTexture = texture;
			}
		}
	}
}
