using System.Collections.Generic;
using UnityEngine;
using SelneRa;
using Pathfinding.Serialization.JsonFx;

/// <summary>
/// Start-up notice for a pending weekly tournament reward (PlayerPrefs "LeaderboardAwards", text
/// "Type|Amount"): it fetches last week's winners into pLeaders, then shows the weekly rewards panel,
/// whose Collect button grants the reward and deletes the key. Shown at most once a session.
/// </summary>
public class UserNotifyTournamentRewards : UserNotify
{
	private enum NotifyState
	{
		NONE,
		LOADING,
		SHOWING,
		DONE
	}

	private const string PanelPath = "pftournamentreward.unity3d/Panel - TournamentWeeklyRewards";
	private const string LeaderboardName = "heroes_special_mission_lb_overall";

	/// <summary>
	/// Last week's winners, top first; empty when they could not be fetched.
	/// </summary>
	public static List<LBEntry> pLeaders = new List<LBEntry>();

	private NotifyState mState = NotifyState.NONE;

	public override bool CanShow()
	{
		return mState == NotifyState.NONE && PlayerPrefs.HasKey(AwardCategory.TournamentAward);
	}

	public override void Show()
	{
		if (!CanShow())
		{
			return;
		}
		mState = NotifyState.LOADING;
		if (ConnectivityMonitor.pIsInternetAvailable)
		{
			WSLeague.GetLastWeekWinners(OnLeadersLoaded, LeaderboardName, 1);
		}
		else
		{
			LoadPanel();
		}
	}

	public override bool IsDone()
	{
		return mState == NotifyState.NONE || mState == NotifyState.DONE;
	}

	private void OnLeadersLoaded(WebServiceEvent inEvent, string inData, object inUserData)
	{
		if (inEvent == WebServiceEvent.COMPLETE && !string.IsNullOrEmpty(inData))
		{
			try
			{
				// Nested objects come as quoted strings, as LastWeeksWinnerPanel reads them.
				List<LBEntry> leaders = JsonReader.Deserialize<List<LBEntry>>(inData.Replace("\"{", "{").Replace("}\"", "}"));
				pLeaders = leaders ?? new List<LBEntry>();
			}
			catch (System.Exception e)
			{
				Log("Failed to read last week's winners: " + e.Message);
				pLeaders = new List<LBEntry>();
			}
		}
		LoadPanel();
	}

	private void LoadPanel()
	{
		ResourceManager.Load(PanelPath, OnPanelLoaded, ResourceManager.ResourceType.Object);
	}

	private void OnPanelLoaded(ResourceEvent inEvent, string inUrl, object inObject, object inData)
	{
		if (inEvent == ResourceEvent.COMPLETE && inObject is GameObject)
		{
			GameObject panelObject = Instantiate((GameObject)inObject);
			panelObject.transform.parent = GuiManager.Instance._OverlayPanels;
			panelObject.transform.localPosition = Vector3.zero;
			panelObject.transform.localScale = Vector3.one;
			UiTournamentRewards panel = panelObject.GetComponent<UiTournamentRewards>();
			if (panel == null)
			{
				Destroy(panelObject);
				mState = NotifyState.DONE;
				return;
			}
			panel.SetReward(PlayerPrefs.GetString(AwardCategory.TournamentAward, string.Empty));
			panel.OnDidHide += OnPanelHidden;
			mState = NotifyState.SHOWING;
			panel.Show();
		}
		else if (inEvent != ResourceEvent.PROGRESS && inEvent != ResourceEvent.WARNING)
		{
			mState = NotifyState.DONE;
		}
	}

	private void OnPanelHidden(GuiPanel inPanel)
	{
		inPanel.OnDidHide -= OnPanelHidden;
		mState = NotifyState.DONE;
	}
}
