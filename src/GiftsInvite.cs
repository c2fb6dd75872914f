/*
 * Invite tab of the gifts screen. It swaps between connected and not-connected views based on the
 * Facebook login state and fills GiftsInviteMenu with invitable friends. When the player is
 * already logged in, the menu is filled at Start. Otherwise the panel subscribes to
 * FacebookManager's invitable-friends event, which OnClickConnectToFB sets off through Login, and
 * unsubscribes in OnDestroy.
 */
using SelneRa;
using SelneRa.Facebook;
using UnityEngine;

public class GiftsInvite : GuiPanel
{
	public GameObject _ActiveGroup;
	public GameObject _FBConnectedGroup;
	public GameObject _FBNotConnectedGroup;
	public GameObject _NoFriendsGroup;
	public GameObject _Arrow;

	public GameObject _Template;

	public GiftsInviteMenu _Menu;

	void Start()
	{
		_FBConnectedGroup.SetActive(SelneRa.Facebook.FacebookManager.pIsLoggedIn);
		_FBNotConnectedGroup.SetActive(!SelneRa.Facebook.FacebookManager.pIsLoggedIn);

		if (SelneRa.Facebook.FacebookManager.pIsLoggedIn)
		{
			OnGetInvitableFriends(true);
		}
		else
		{
			SelneRa.Facebook.FacebookManager.Instance.OnGetInvitableFriends += OnGetInvitableFriends;
		}
	}

	/// <summary>
	/// A false status only hides the loading cursor and leaves the not-connected view in place.
	/// </summary>
	void OnGetInvitableFriends(bool status)
	{
		UiLoadingCursor.Show(false);

		if (status)
		{
			_FBConnectedGroup.SetActive(status);
			_FBNotConnectedGroup.SetActive(!status);

			UiLoadingCursor.Show(true);

			AddFInvitableriends();
		}
	}

	public override void Show(bool animate = true)
	{
		_ActiveGroup.SetActive(true);
		// The arrow is shown only when the player has no friends.
		_Arrow.SetActive(FriendManager.pInstance.pFriends.Count == 0);

		base.Show(animate : animate);
	}

	public override void Hide(bool animate = true)
	{
		base.Hide(animate : animate);

		_ActiveGroup.SetActive(false);
	}

	public void OnClickInvite()
	{
		UiAddFriends.ShowUi();
	}

	public void OnClickConnectToFB()
	{
		UiLoadingCursor.Show(true);
		SelneRa.Facebook.FacebookManager.Instance.Login();
	}

	void AddFInvitableriends()
	{
		_Menu.PopulateItems(SelneRa.Facebook.FacebookManager.Instance.InvitableFriends);

		// The no-friends view appears only when both the friend list and the invitable list are
		// empty.
		_NoFriendsGroup.SetActive(FriendManager.pInstance.pFriends.Count == 0 && SelneRa.Facebook.FacebookManager.Instance.InvitableFriends.Count == 0);

		UiLoadingCursor.Show(false);

		CacheAnims();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		SelneRa.Facebook.FacebookManager.Instance.OnGetInvitableFriends -= OnGetInvitableFriends;
	}

	public void OnClickAdd()
	{
		UiAddFriends.ShowUi();
	}
}
