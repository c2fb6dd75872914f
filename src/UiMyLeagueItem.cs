/*
 * Fills one leaderboard row from an LBEntry. A positive rank shows a player row with rank, name,
 * flag, profile picture and formatted winnings. Ranks -1 and -2 are marker rows that show the
 * promotion-zone text or the gap before the local player. Rank shields come from a config list of
 * rank thresholds paired with sprite names.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SelneRa;
using SelneRa.UI;

public class UiMyLeagueItem : CGWidget 
{
	public UILabel _Rank;
	public UILabel _Name;
	public UILabel _TotalWinnings;
	public UISprite _RankBase;
	public UITexture _Country;
	public UIProfilePicture2D _ProfilePic;
	public UISprite _LocalPlayerHighlighter;

	public GameObject _LBContainer;
	public GameObject _PromotionContainer;
	public UILabel _PromotionText;
	public UILabel _PromotionSubText;
	public UILabel _RankGapText;

	public Texture _DefaultPic;

	public const string GDATACONFIG_RankRewardBag = "LBRankRewardBag";

	public string _GoldRankSprite = "GoldShield";
	public string _SilverRankSprite = "SilverShield";
	public string _BronzeRankSprite = "BronzShield";

	public void Init(LBEntry lbEntry, int promotionZoneCount)
	{
		Reset();
		// Any rank of 0 or below counts as a marker row.
		bool isRealEntry = lbEntry.rank > 0;
		_LBContainer.SetActive(isRealEntry);
		_PromotionContainer.SetActive(!isRealEntry);
	
		if(isRealEntry)
		{
			List<RankInfo> rankInfo = GetInfo(GameDataConfig.GetStringArray(GDATACONFIG_RankRewardBag, new string[0]));
			string rankSprite = GetSpriteForRank(lbEntry.rank, rankInfo);
			// The shield sprite is set only inside the promotion zone; outside it, the alpha below
			// makes the base nearly invisible.
			if(promotionZoneCount > 0 && lbEntry.rank <= promotionZoneCount && !String.IsNullOrEmpty(rankSprite))
				_RankBase.spriteName = rankSprite;

			if(_RankBase != null)
			{
				_RankBase.alpha = lbEntry.rank <= promotionZoneCount ? 0.6f : 0.01f;
			}

			_Rank.text = lbEntry.rank.ToString();
			bool isLocalPlayer = Utilities.IsLocalPlayerID(lbEntry.member);
			_Name.text = isLocalPlayer ? Localization.Get("you") : lbEntry.member_data.name;
			_ProfilePic.UserID = lbEntry.member;
			_Country.mainTexture = UserData.GetCountryFlag(lbEntry.member_data.country);
			_TotalWinnings.text = GetNumInUSFormat((int)lbEntry.score);
			_LocalPlayerHighlighter.alpha = isLocalPlayer ? 1 : 0;
		}
		else
		{
			if(lbEntry.rank == -1)
			{
				_PromotionText.text = lbEntry.member;

				_RankGapText.transform.parent.gameObject.SetActive(false);
				_PromotionText.transform.parent.gameObject.SetActive(true);

				if(_PromotionSubText != null)
				_PromotionSubText.text = GetNumInUSFormat(lbEntry.score);
			}
			else
			if(lbEntry.rank == -2)
			{
				_RankGapText.text = lbEntry.member;

				_PromotionText.transform.parent.gameObject.SetActive(false);
				_RankGapText.transform.parent.gameObject.SetActive(true);
			}
		}
	}

	public void OnClickShowProfile()
	{
		if(_ProfilePic != null && _ProfilePic.UserID != null)
			UiProfile.ShowUi(_ProfilePic.UserID);
	}

	private void Reset()
	{
		_ProfilePic.SetTexture(_DefaultPic);
	}

	private string GetSpriteForRank(int rank, List<RankInfo> info)
	{
		string rankSprite = string.Empty;
		// Expects pairs of threshold and sprite in ascending threshold order, and picks the sprite
		// of the last threshold that is not above the rank. For example, with thresholds 1, 4 and
		// 11, rank 5 stops at i=2 because 5<11 and picks index 1, while rank 20 keeps the last
		// entry. An empty list makes ranges -1, and the read below then throws.
		int ranges = info.Count - 1;
		int selectedIndex = ranges; 
		for(int i = 1; i <= ranges; ++i)
		{
			int tmpRank = info[i].Rank;
			if(rank < tmpRank)
			{
				selectedIndex = i - 1;
				selectedIndex = selectedIndex < 0 ? 0 : selectedIndex;
				break;
			}
		}

		rankSprite = info[selectedIndex].SpriteName;
		return rankSprite;
	}

	public class RankInfo
	{
		public int Rank;
		public string SpriteName;
		public RankInfo(int rank, string spritename)
		{
			Rank = rank;
			SpriteName = spritename;
		}
	}
	
	private List<RankInfo> GetInfo(string[] data)
	{
		List<RankInfo> information = new List<RankInfo>();
		
		int chunk = 2;
		// Reads the flat array two items at a time, taking even slots as ranks and odd slots as
		// sprite names. A leftover odd item is ignored, and a non-numeric rank makes int.Parse
		// throw.
		for(int i = 0; i < data.Length / 2; ++i)
		{
			information.Add(new RankInfo(int.Parse(data[i * chunk]), data[i * chunk + 1]));
		}
		
		return information;
	}

	/// <summary>
	/// For example, 3,000,000 gives "3 M", 2,500,000 gives "2.5 M", 20,000 gives "20 K" and 15,250
	/// gives "15.25 K". Values up to 9,999 stay whole numbers, grouped with the current culture's
	/// separator.
	/// </summary>
	public static string GetNumInUSFormat(long arg1)
	{
		if (arg1 > 999999)
		{
			long remainder = arg1 % 1000000;
			if (remainder == 0)
			{
				return string.Format("{0:0} M", arg1 / 1000000f);
			}
			return string.Format("{0:0.0} M", arg1 / 1000000f);
		}
		if (arg1 > 9999)
		{
			long remainder = arg1 % 1000;
			if (remainder == 0)
			{
				return string.Format("{0:0} K", arg1 / 1000f);
			}
			return string.Format("{0:0.00} K", arg1 / 1000f);
		}
		return string.Format("{0:n0}", arg1);
	} 
}
