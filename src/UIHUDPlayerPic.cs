using UnityEngine;
using SelneRa.UI;

/// <summary>
/// A match player's picture on the HUD, with the player's country flag when _Country is set.
/// </summary>
public class UIHUDPlayerPic : MonoBehaviour
{
	public UIProfilePicture2D _ProfilePic;
	public UITexture _Country;

	private KOTournamentPlayer mPlayer;

	public UIProfilePicture2D ProfilePic
	{
		get { return _ProfilePic; }
	}

	public void Set(KOTournamentPlayer inPlayer)
	{
		mPlayer = inPlayer;
		if (mPlayer == null)
		{
			return;
		}
		if (_ProfilePic != null)
		{
			_ProfilePic.SetTexture(mPlayer.pAvatarPicture);
		}
		if (_Country != null)
		{
			_Country.mainTexture = mPlayer.GetCountry();
		}
	}
}
