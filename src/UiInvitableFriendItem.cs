/*
 * Fills one friend-list row from a Facebook user and handles inviting that user. Init sets the
 * name, starts an asynchronous picture load and shows either the content container or the gap
 * widget, depending on whether a user was given. Clicking invite subscribes to the manager's
 * invite event and then sends a one-user invite. The handler unsubscribes itself, shows a
 * localized popup and, on success, drops the user from the invitable list and raises
 * OnInviteComplete. Reset clears the row so it can be reused, and OnDestroy removes any
 * subscription still pending.
 */
using UnityEngine;
using SelneRa;
using SelneRa.Facebook;
using System;

public class UiInvitableFriendItem : MonoBehaviour
{
	public UILabel friendName;
	public UITexture friendPicture;
	public UISprite _Flag;

	public GameObject _InviteBtn;
	public GameObject _Container;
	public GameObject _GapWidget;

	public Action OnInviteComplete;

	public User mFacebookUser;
		
	/// <summary>
	/// A null user shows only the gap widget and leaves mFacebookUser and the picture as they were.
	/// </summary>
	public void Init(SelneRa.Facebook.User fbUser, UIGrid friendsPanel, int id)
	{
		gameObject.name = id.ToString();

		SetContainerState(fbUser != null);
		if(fbUser != null)
		{
			mFacebookUser = fbUser;
			friendName.text = mFacebookUser.FirstName;

			ResourceManager.LoadURL(fbUser.UrlToPicture, OnPicLoaded, ResourceManager.ResourceType.Texture);

			if(_InviteBtn != null)
			{
				_InviteBtn.gameObject.SetActive(true);
				Vector3 nPos = _InviteBtn.transform.localPosition;
				// Moves the invite button back to local y = 0 while keeping its x and z; Reset
				// does the same.
				nPos.y = 0;	
				_InviteBtn.transform.localPosition = nPos;
			}
		}
	}

	/// <summary>
	/// Keeps the container and the gap widget in opposite states, and skips either one when it
	/// isn't assigned.
	/// </summary>
	void SetContainerState(bool inStatus)
	{
		if(_Container != null)
		{
			_Container.SetActive(inStatus);
		}

		if(_GapWidget != null)
		{
			_GapWidget.SetActive(!inStatus);
		}
	}

	/// <summary>
	/// Only a COMPLETE event that carries a Texture replaces the picture; any other result leaves
	/// the current picture in place.
	/// </summary>
	void OnPicLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
	{
		if(inEvent == ResourceEvent.COMPLETE)
		{
			Texture tempTexture = inObject as Texture;
			if(tempTexture != null)
			{
				friendPicture.mainTexture = tempTexture;
			}
		}
	}

	public void OnClickInvite()
	{
		// Subscribes before sending, so a result raised during InviteFriends itself is still
		// received.
		FacebookManager.Instance.OnInviteFriend += OnInviteFriendsEvent;
		FacebookManager.Instance.InviteFriends(new System.Collections.Generic.List<User>(){mFacebookUser});
	}

	private void OnInviteFriendsEvent(bool success, int count)
	{
		FacebookManager.Instance.OnInviteFriend -= OnInviteFriendsEvent;

		PopupData popupData = new PopupData();
		popupData.title = Localization.Get("fb_invite_sent_title");
		popupData.showOk = true;
		if(success)
		{
			SelneRa.Facebook.FacebookManager.Instance.InvitableFriends.Remove(mFacebookUser);
			popupData.message = Localization.Get("invite_friends_success");
			Singleton<GuiManager>.Instance.popupPanel.ShowPanel(popupData);
			if(OnInviteComplete != null)
			{
				OnInviteComplete();
			}
		}
		else
		{
			popupData.message = Localization.Get("invite_friends_failed");
			Singleton<GuiManager>.Instance.popupPanel.ShowPanel(popupData);
		}
	}

	/// <summary>
	/// Unsubscribes if the row is destroyed before the invite result arrives, so the manager stops
	/// calling into a destroyed object.
	/// </summary>
	void OnDestroy()
	{
		FacebookManager.Instance.OnInviteFriend -= OnInviteFriendsEvent;
	}

	public void Reset()
	{
		if(friendPicture != null)
		{
			friendPicture.mainTexture = null;
		}
		mFacebookUser = null;
		SetContainerState(false);

		if(_InviteBtn != null)
		{
			_InviteBtn.gameObject.SetActive(false);
			Vector3 nPos = _InviteBtn.transform.localPosition;
			nPos.y = 0;	
			_InviteBtn.transform.localPosition = nPos;
		}
	}
}
