using SelneRa;
using SelneRa.UI;
using UnityEngine;

/// <summary>
/// One player slot in the friends and suggested-player lists: name, picture, flag, medals and
/// online mark. A click sends _ClickMessage with this item up the hierarchy, so the panel holding
/// the slot handles it (UiPlayWithFriends.OnChallengeFriends, UiAddFriends.OnClickAddRandom).
/// </summary>
public class UiFriendItem : MonoBehaviour
{
	public UILabel _Name;
	public UILabel _Medals;
	public UIProfilePicture2D _ProfilePic;
	public UITexture _CountryIcon;
	public GameObject _OnlineStatus;
	public string _ClickMessage = "OnChallengeFriends";

	private CGPlayerInfo mFriendInfo;

	public CGPlayerInfo pFriendInfo
	{
		get
		{
			return mFriendInfo;
		}
	}

	public void Init(CGPlayerInfo inFriendInfo)
	{
		mFriendInfo = inFriendInfo;
		gameObject.SetActive(inFriendInfo != null);
		if (inFriendInfo == null)
		{
			return;
		}
		if (_Name != null)
		{
			_Name.text = inFriendInfo.Name;
		}
		if (_Medals != null)
		{
			_Medals.text = inFriendInfo._CurrentMedals.ToString();
		}
		if (_ProfilePic != null)
		{
			_ProfilePic.UserID = inFriendInfo._UUID;
		}
		if (_CountryIcon != null)
		{
			_CountryIcon.mainTexture = UserData.GetCountryFlag(inFriendInfo._Country);
		}
		if (_OnlineStatus != null)
		{
			_OnlineStatus.SetActive(inFriendInfo._IsOnline);
		}
	}

	public void OnClick()
	{
		if (mFriendInfo != null && !string.IsNullOrEmpty(_ClickMessage))
		{
			SendMessageUpwards(_ClickMessage, this, SendMessageOptions.DontRequireReceiver);
		}
	}
}
