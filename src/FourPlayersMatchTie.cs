/*
 * Shows a results popup for a four-player match that ended in a tie. ShowPopUp turns on the
 * loading cursor and loads the panel bundle, passing the match along as user data. OnUILoaded then
 * instantiates the panel under the GUI root, stores the match and its players, and calls Show,
 * which sorts the players and fills one row per PlayersInfo entry. OnNewMatchClicked starts a new
 * match only when the user's soft currency covers the match's bet, and opens the shop otherwise.
 */
using System;
using SelneRa;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using SelneRa.UI;


public class FourPlayersMatchTie : GuiPanel {


	/// <summary>
	/// One display row: background widgets that are tinted for the local player, plus labels for
	/// rank and score and the avatar picture.
	/// </summary>
	[Serializable]
	public class PlayersInfo
	{
		public UIWidget[] _PlayerBase;
		public UILabel _Rank;
		public UIProfilePicture2D _AvtarImage;
		public UILabel _Score;

	}

	/// <summary>
	/// Invoked from OnNewMatchClicked after the panel hides, and only when something has
	/// subscribed.
	/// </summary>
	public static Action OnNewMatchButtonClicked;
	public Color _LocalPlayerIndicator = Color.blue;

	public PlayersInfo[] _PlayerInfo;
	public const string BundlePath = "onevsoneui.unity3d/Panel-1vs3MatchTiePopUp";

	private List<KOTournamentPlayer> mPlayers = new List<KOTournamentPlayer>();
	private KOTournamentStageMatch mMatch;

	/// <summary>
	/// The match travels as user data so that the static load callback can attach it to the panel
	/// instance it creates.
	/// </summary>
	public static void ShowPopUp(KOTournamentStageMatch match)
	{
		UiLoadingCursor.Show (true);
		ResourceManager.Load (BundlePath, OnUILoaded, ResourceManager.ResourceType.Object, match);
	}
	
	/// <summary>
	/// COMPLETE builds and shows the panel, FAILED logs the error and hides the loading cursor, and
	/// any other event is ignored.
	/// </summary>
	static void OnUILoaded (ResourceEvent inEvent, string inURL, object inObject, object inUserData)
	{
		if (inEvent == ResourceEvent.COMPLETE)
		{
			FourPlayersMatchTie fourPlayer = Utilities.Instantiate<FourPlayersMatchTie> (inObject,"Panel-FourPlayersMatchTie", Singleton<GuiManager>.Instance._Root.transform);
			Debug.Log (inUserData == null );
			fourPlayer.mMatch = (KOTournamentStageMatch)inUserData;
			fourPlayer.mPlayers = fourPlayer.mMatch.GetPlayersInMatch <KOTournamentPlayer>();
			fourPlayer.Show();

		}
		else if (inEvent == ResourceEvent.FAILED)
		{
			CGDebug.LogError ("Failed to load : " + inURL);
			UiLoadingCursor.Show (false);
		}
		
	}

	public override void Show (bool animate = true)
	{
		base.Show (animate);

		// Sorts players by descending score, so row 0 holds the top scorer and the rank rules
		// below can compare positions 2 and 3 directly.
		mPlayers.Sort(delegate(KOTournamentPlayer a, KOTournamentPlayer b) {
			return b.Score.CompareTo(a.Score);
		});

		// Read after the sort, so this equals the score of mPlayers[0].
		int maxScore = mPlayers.Max <KOTournamentPlayer> (player=> player.Score);
		for(int i =0; i < _PlayerInfo.Length;i++)
		{
			if (_PlayerInfo[i] != null)
			{
				// Row i shows mPlayers[i], so rows and players are paired by index.
				if (mPlayers[i].IsLocal)
				{
					for(int j =0; j < _PlayerInfo[i]._PlayerBase.Length;j++)
					{
						_PlayerInfo[i]._PlayerBase[j].color = _LocalPlayerIndicator;
					}
				}
				_PlayerInfo[i]._AvtarImage.SetTexture(mPlayers[i].pAvatarPicture);
				_PlayerInfo[i]._Score.text = mPlayers[i].Score.ToString();
				// Every player with the top score is ranked 1. A tie between the last two places
				// ranks the last two players 3 and a second place without the top score 2. Otherwise
				// the rank is the index i, so the second row shows "1" and the fourth shows "3".
				if (mPlayers[i].Score == maxScore)
				{
					_PlayerInfo[i]._Rank.text = "1";
				}
				else if(mPlayers[2].Score == mPlayers[3].Score)
				{
					_PlayerInfo[i]._Rank.text = i >= 2 ? "3" : "2";
				}
				else
				{
					_PlayerInfo[i]._Rank.text = i.ToString();
				}
			}

		}

	}

	public void OnClose()
	{
		Hide();
	}

	public void OnNewMatchClicked()
	{
		// The check uses the bet amount of the match that just finished.
		if (UserData.pInstance.SoftCurrency >= mMatch.GetBetAmount())
		{
			Singleton<ChallengerMannequin>.Instance.ResetChallengers();
			Hide();
			if (OnNewMatchButtonClicked != null)
			{
				OnNewMatchButtonClicked();
			}
		}
		else
		{
			UiShop.LoadStoreWithType (CurrencyType.SoftCurrency);
		}
	}
}
