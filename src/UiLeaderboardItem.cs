/*
 * Binds one leaderboard entry to a row of UI widgets. SetupItem stores the entry, then fills the
 * background tint, score, levels, name, rank text, goals, flag and profile picture, and
 * SetRankIcon reads the stored entry to choose a rank object. Reset clears the picture texture
 * before a row is rebound, and OpenPlayersProfile opens the stored member's profile or, failing
 * that, the picture's user.
 */
using UnityEngine;
using SelneRa;
using SelneRa.Facebook;
using SelneRa.UI;
using System;
using System.Globalization;

/// <summary>
/// Handles the Tournament LastWinners List Entry Item
/// </summary>
public class UiLeaderboardItem : BaseBehaviour
{
    #region Variables

    public UITexture _CountryIcon = null;
    public UISprite _HighlightItem = null;
    public UISprite _BackgroundItem = null;
    public GameObject[] _Ranks = null;
    public UITexture _IconTexture = null;
    public UILabel _Rank = null;
    public UILabel _Score = null;
    public UILabel _Goals = null;
    public UILabel _Levels = null;

    private LBEntry mLeaderboardItem = null;

    [NonSerialized]
    public User FBUserData = null;
    public Action<User> OnInviteClickCallback = null;
    public UILabel _Name = null;
    public Color _Color1 = new Color(0, 0, 0, 0);
    public Color _Color2 = new Color(0, 0, 0, 0.2f);

    #endregion Variables


    #region Properties

    /// <summary> 
    /// Set the value of your goal 
    /// </summary>
    public int pGoals
    {
        set
        {
            if (_Goals != null)
            {
                // Formats with en-US grouping, so 1234567 shows as 1,234,567.
                _Goals.text = value.ToString("N0", CultureInfo.CreateSpecificCulture("en-US"));
            }
        }
    }

    #endregion Properties


    /// <summary>
    /// Starts a request to get profile picture and rank icon
    /// </summary>
    /// <param name="lbEntry"></param>
    public void SetupItem(LBEntry lbEntry, bool inShowRankNumber = true)
    { 
        if (lbEntry == null)
        { 
            return;
        }

        // Must be stored before SetRankIcon runs, because SetRankIcon reads the rank from this
        // field.
        mLeaderboardItem = lbEntry;
        
        if (_BackgroundItem != null)
        {
            // Ranks of 4 and above use _Color1 (fully transparent by default); ranks below 4 use
            // _Color2 (black at 0.2 alpha).
            _BackgroundItem.color = (lbEntry.rank >= 4 ? _Color1 : _Color2);
        }

        // A negative score is written back to the entry as 0, so the passed LBEntry object itself
        // changes.
        if (lbEntry.score < 0)
        {
            lbEntry.score = 0;
        }

        if (_Levels != null)
		{
			_Levels.text = lbEntry.member_data.levels.ToString();		
		}

        SetRankIcon();
        _Score.text = lbEntry.score.ToString("N0", CultureInfo.CreateSpecificCulture("en-US"));
		
		// For the local player the name reads the localized "you", and inShowRankNumber decides
		// whether the "# " prefix is used; other players always get the prefix, e.g. "# 12".
		if (Utilities.GetUUID() == lbEntry.member)
        {		
			if (_Name != null) _Name.text = Localization.Get("you");
            if (_Rank != null)
            {
                if (inShowRankNumber)
                {
                    _Rank.text = "# " + mLeaderboardItem.rank.ToString("N0", CultureInfo.CreateSpecificCulture("en-US"));
                }
                else
                {
                    _Rank.text = mLeaderboardItem.rank.ToString("N0", CultureInfo.CreateSpecificCulture("en-US"));
                }
            }
		}
		else
		{			
			if (_Name != null) _Name.text = lbEntry.member_data.name;			
            if (_Rank != null) _Rank.text = "# " + mLeaderboardItem.rank.ToString("N0", CultureInfo.CreateSpecificCulture("en-US"));
		}

        pGoals = lbEntry.member_data.goals;
        // Names the GameObject after the rank.
        name = lbEntry.rank.ToString();

        if (_CountryIcon != null && !string.IsNullOrEmpty(lbEntry.member_data.country))
        {
            _CountryIcon.mainTexture = UserData.GetCountryFlag(lbEntry.member_data.country);
        }

        UIProfilePicture2D lProfilePic2d = _IconTexture.GetComponent<UIProfilePicture2D>();
        if (lProfilePic2d != null)
        {
            lProfilePic2d.UserID = lbEntry.member;
        }

    }

    /// <summary>
    /// Makes Ranks icon for Player visible in Winners List Item
    /// </summary>
    public void SetRankIcon()
    {
        if (_Ranks != null && _Ranks.Length > 0)
        {
            for (int i = 0; i < _Ranks.Length; i++)
            {
                // Rank 1 activates element 0, rank 2 activates element 1, and so on; a rank with
                // no matching element leaves all of them off.
                _Ranks[i].SetActive(mLeaderboardItem.rank - 1 == i);
            }
            
            if (_Rank != null)
            {
                // The numeric rank label is shown only for ranks of 4 and above.
                _Rank.gameObject.SetActive(mLeaderboardItem.rank >= 4);
            }
        }
    }

    public void OnInvite()
    {
        if (OnInviteClickCallback != null)
        {
            OnInviteClickCallback(FBUserData);
        }
    }

    public void Reset()
    {
        if (_IconTexture != null)
        {
            _IconTexture.mainTexture = null;
        }
    }
    
    public void OpenPlayersProfile()
    {
        if(mLeaderboardItem != null && ! string.IsNullOrEmpty( mLeaderboardItem.member))
        {
            UiProfile.ShowUi(mLeaderboardItem.member);
        }
        else
        {
            // Without a stored member id, the user id last given to the profile picture is used
            // instead.
            UiProfile.ShowUi(_IconTexture.GetComponent<UIProfilePicture2D>().UserID);
        }
    }
}
