/*
 * Fills a league result panel with the player's picture, last rank, and the shields of the current
 * and next league. The league list is read from config once per instance, the first time it is
 * needed.
 */
using UnityEngine;
using SelneRa;
using SelneRa.UI;

public class UiLeaguePromotionBase : MonoBehaviour
{
    
    public UIProfilePicture2D _ProfilePic;
    public UILabel _Rank;
    public UISprite _Trophy;
    public CGWidget _CurrentTrophy;
    public CGWidget _RewardingTrophy;

    string[] mLeagueNames;

    #region PRIVATE_METHODS
    private void GetLeagueNames()
    {
        string leagueNames = GameDataConfig.GetString("LeagueNames", "Beginner");
        mLeagueNames = leagueNames.Split(';');
    }
    #endregion
    #region PUBLIC_METHODS

    public virtual void UpdateInfo(ServerAwards reward)
    {
        _ProfilePic.SetTexture(UserData.pInstance.pAvatarPicture);
        // A negative rank hides the parent of the rank label instead of showing a number.
        if (reward.rank < 0)
            _Rank.transform.parent.gameObject.SetActive(false);
        else
            _Rank.text = "#" + reward.rank;
        SetZoneShield();
    }

    private void SetZoneShield()
    {
        int currentZoneID = 0;
        if (mLeagueNames == null)
            GetLeagueNames();
        for (int i = 0; i < mLeagueNames.Length; i++)
        {
            // The comparison ignores case. A zone that is not in the list falls back to index 0.
            if (UserData.pInstance.Zone.ToUpper() == mLeagueNames[i].ToUpper())
            {
                currentZoneID = i;
                break;
            }
        }

        string sprName = "Shield" + (currentZoneID + 1);
        _Trophy.spriteName = sprName;

        _CurrentTrophy._Sprite.spriteName = sprName;
        _CurrentTrophy._Label.text = Localization.Get("league_name_" + (currentZoneID + 1));

        // The rewarding shield is always one league above the current one. For example, a zone at
        // index 1 shows Shield2 and league_name_2 as current, and Shield3 and league_name_3 as
        // next.
        sprName = "Shield" + (currentZoneID + 2);
        _RewardingTrophy._Sprite.spriteName = sprName;
        _RewardingTrophy._Label.text = Localization.Get("league_name_" + (currentZoneID + 2));
    }

    #endregion
}
