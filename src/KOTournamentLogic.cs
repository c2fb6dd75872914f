/*
 * Runs the knockout tournament state. Init wires the selection and tree UI callbacks; choosing a
 * tournament creates or reinitialises one RealTimeTournamentManager, joins it and remembers the
 * choice so a new-match click rejoins the same tournament. DeInit tears the manager down if one
 * exists.
 */
using UnityEngine;
using SelneRa;

public class KOTournamentLogic : StateBase
{
    public const string LogIdentity = "[KOTournamentLogic] - ";

    RealTimeTournamentManager mTournamentManager;
    /// <summary>
    /// Last tournament chosen, kept for OnNewmatchClicked.
    /// </summary>
    private CGTournamentsList.CGTournament mArenaSelected;

    protected override void Init()
    {
        base.Init();

        Log(" Inited ");

        GuiManager.HideTransitionPanel();
        FriendManager.pCanShowNotification = true;

        // Plain assignment replaces any handler already stored in these static delegates.
        UiTournamentSelection.OnTournamentSelectedToPlay = HandleOnStageSelected;
        UIKOTournamentTree.OnNewMatchClicked = OnNewmatchClicked;
    }
    protected override void DeInit()
    {
        base.DeInit();

        if (mTournamentManager != null)
        {
            mTournamentManager.DeInit();
        }
    }
    void HandleOnStageSelected(CGTournamentsList.CGTournament tournamentSelected)
    {
        SelneRa.FriendManager.pCanShowNotification = false;
        // The manager's GameObject is built on the first selection and then reused, so later
        // selections only call Init again.
        if (mTournamentManager == null)
        {
            mTournamentManager = new GameObject("KOTournamentManager").AddComponent<RealTimeTournamentManager>();
            mTournamentManager.Init();
        }
        else
        {
            mTournamentManager.Init();
        }
        // The static tournament field is set before JoinTournament runs.
        RealTimeTournamentManager._Tournament = tournamentSelected;
        mTournamentManager.JoinTournament(tournamentSelected);
        mArenaSelected = tournamentSelected;
    }

    void Log(string inLog)
    {
        CGDebug.Log(LogIdentity + inLog, CGDebug.Mask.KOTournament, CGDebug.Priority.Low);
    }
    void LogError(string inLog)
    {
        CGDebug.LogError(LogIdentity + inLog, CGDebug.Mask.KOTournament, CGDebug.Priority.High);
    }

    void OnNewmatchClicked()
    {
        mTournamentManager.JoinTournament(mArenaSelected);
    }
}
