/*
 * Fills one snapshot row from a leaderboard entry. For the local player, the new rank goes to
 * _NewRank, and _Rank shows the rank stored in PlayerPrefs for the league type. Other players show
 * their rank in _Rank only.
 */
using UnityEngine;
using SelneRa;
using SelneRa.UI;

public class UiLBProgressPopupItem : CGWidget
{
	public UILabel _NewRank;
	public UILabel _Rank;
	public UILabel _Name;
	public UIProfilePicture2D _ProfilePic;
	public UITexture _Country;
	public UILabel _Score;
	public GameObject _LocalPlayerHighlighter;
	public Anim3D _MoveInAnim3d;
	public UISprite _MedalsIcon;
	public UISprite _CashIcon;

	public void Init(LBEntry lbEntry, bool isMedalsValue, UiLBProgressPopup.LBType type)
	{
		_ProfilePic.UserID  = lbEntry.member;
		if(Utilities.IsLocalPlayerID(lbEntry.member))
		{
			_NewRank.text = lbEntry.rank.ToString();

			if(type == UiLBProgressPopup.LBType.MyLeague)
			{
				// int.MaxValue is the default when no rank was stored and is shown as "--"; for
				// GlobalLeague the player's _Rank is left as set in the template.
				int oldRank = PlayerPrefs.GetInt("PlayerLBRank", int.MaxValue);
				_Rank.text = oldRank == int.MaxValue ? "--" : oldRank.ToString();
			}
			else if(type == UiLBProgressPopup.LBType.FriendsLeague)
			{
				int oldRank = PlayerPrefs.GetInt("PlayerLBFriendsRank", int.MaxValue);
				_Rank.text = oldRank == int.MaxValue ? "--" : oldRank.ToString();
			}
		}
		else
		{
			_Rank.text = lbEntry.rank.ToString();
		}
		_Name.text = lbEntry.member_data.name;
		_Country.mainTexture = UserData.GetCountryFlag(lbEntry.member_data.country);
		// The score is truncated to int before formatting.
		_Score.text = UiMyLeagueItem.GetNumInUSFormat((int)lbEntry.score).ToString();
		// Exactly one of the medals and cash icons is active.
		_MedalsIcon.gameObject.SetActive(isMedalsValue);
		_CashIcon.gameObject.SetActive(!isMedalsValue);
	}
}
