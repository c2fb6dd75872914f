using System;
using SelneRa;
using SelneRa.UI;
using UnityEngine;

/// <summary>
/// One friend slot in the send/request gifts list: a checkbox that is enabled only while a gift
/// can be sent to that friend. Ticking reports to the menu above (GiftsSendAndRequestMenu).
/// </summary>
public class GiftItem : MonoBehaviour
{
	public GameObject _Container;
	public UILabel _Name;
	public UIProfilePicture2D _ProfilePic;
	public UICheckbox _CheckBox;
	public CGPlayerInfo _Player;

	private UICheckbox mSelectAll;
	private Action<CGPlayerInfo, bool> mCallback;
	// The blank player the slot was loaded with; an empty slot holds it, as the menu reads every slot's player.
	private CGPlayerInfo mNoPlayer;

	public void Init(CGPlayerInfo inPlayer, UICheckbox inSelectAll, Action<CGPlayerInfo, bool> inCallback)
	{
		_Player = inPlayer ?? mNoPlayer;
		mSelectAll = inSelectAll;
		mCallback = inCallback;
		if (_Container != null)
		{
			_Container.SetActive(inPlayer != null);
		}
		if (inPlayer == null)
		{
			return;
		}
		if (_Name != null)
		{
			_Name.text = inPlayer.Name;
		}
		if (_ProfilePic != null)
		{
			_ProfilePic.UserID = inPlayer._UUID;
		}
		RefreshState();
	}

	/// <summary>
	/// True while a gift of the current type can be sent to this friend.
	/// </summary>
	public bool IsEnabled()
	{
		return _Player != mNoPlayer && GiftsPanel.CanSendGift(_Player._UUID);
	}

	public void Reset()
	{
		if (mNoPlayer == null)
		{
			mNoPlayer = _Player;
		}
		_Player = mNoPlayer;
		mCallback = null;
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
		if (_Player == mNoPlayer || _CheckBox == null)
		{
			return;
		}
		_Player._IsChecked = _CheckBox.isChecked;
		if (mCallback != null)
		{
			mCallback(_Player, _CheckBox.isChecked);
		}
		GiftsSendAndRequestMenu menu = GetComponentInParent<GiftsSendAndRequestMenu>();
		if (menu != null)
		{
			menu.HandelOnItemSelected(this, _CheckBox.isChecked);
		}
	}

	private void OnGiftSent()
	{
		RefreshState();
	}

	private void RefreshState()
	{
		if (_CheckBox == null || _Player == mNoPlayer)
		{
			return;
		}
		bool enabled = IsEnabled();
		_CheckBox.enabled = enabled;
		_CheckBox.isChecked = enabled && (_Player._IsChecked || (mSelectAll != null && mSelectAll.isChecked));
	}
}
