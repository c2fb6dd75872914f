/*
 * Shows the weekly league result, with the reward passed through the bundle load as user data.
 * ShowResults fills either the promotion view or the no-promotion view, moves the player to the
 * reward's zone, and resets the weekly rank baseline and winnings. Collecting a promotion opens
 * the bag flow. The panel hides when the bag screen closes, either directly or after a sale offer
 * is skipped or bought, and the league progression popup follows the hide.
 */
using UnityEngine;
using SelneRa;
using SelneRa.Facebook;
using SelneRa.SoccerHeroes.UI.Bag;
using SelneRa.SoccerHeroes.Bag.Sale;
using SelneRa.Gameplay.Achievements;

public class UiLeagueResultsPopup : GuiPanel
{
    public const string BundlePath = "leaderboard.unity3d/Panel-LeagueResultsScreen";

    public UiLeaguePromotion _Promotion;
    public UiLeagueNoPromotion _NoPromotion;

    /// <summary>
    /// Set by ShowResults. OnCollectReward and OnHiding read its rewardsType.
    /// </summary>
    ServerAwards mRewards;

    #region STATIC_METHODS

    public static void ShowLeagueResults(ServerAwards reward)
    {
        UiLoadingCursor.Show();
        // The reward is passed as user data and cast back to ServerAwards in OnUILoaded.
        ResourceManager.Load(BundlePath, OnUILoaded, ResourceManager.ResourceType.Object, reward);
    }

    private static void OnUILoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            UiLeagueResultsPopup currentPanel = Utilities.Instantiate<UiLeagueResultsPopup>(inObject, "Panel-LeagueResultsScreen", Singleton<GuiManager>.Instance._Root.transform);
            currentPanel.ShowResults(inUserData as ServerAwards);
            UiLoadingCursor.Show(false);
        }
        else if (inEvent == ResourceEvent.ERROR)
        {
            CGDebug.LogError("Failed to load : " + inURL);
            UiLoadingCursor.Show(false);
        }
    }
    #endregion

    #region PUBLIC_METHODS

    private void ShowResults(ServerAwards reward)
    {
        mRewards = reward;

        // "None" marks a week without promotion; every other type is handled as a bag reward.
        if (reward.rewardsType == "None")
        {
            _NoPromotion.UpdateInfo(reward);
            _NoPromotion.gameObject.SetActive(true);
        }
        else
        {
            _Promotion.UpdateInfo(reward);
            _Promotion.gameObject.SetActive(true);

            //Update achievement if got promotion
            string leagueNames = GameDataConfig.GetString("LeagueNames", "Beginner,Novice");
            var leagueNamesList = new System.Collections.Generic.List<string>(leagueNames.Split(';'));
            // The new zone's position in the configured list is passed to SetLeagueAchievements.
            // FindIndex gives -1 if the zone is not listed.
            var zoneId = leagueNamesList.FindIndex(lbName => lbName == reward.Zone);
            CGAchievementManager.pInstance.SetLeagueAchievements(zoneId);
        }
        UserData.pInstance.Zone = reward.Zone;
        // Reset to int.MaxValue, so the next CheckPlayerRankedUpOrNot treats any rank in the new
        // zone as an improvement.
        PlayerPrefs.SetInt(UiLeaderboard.PlayerLBRankKey, int.MaxValue);
        UserData.pInstance.TotalWinningsLB = 0;

        // Posts a zero score to the new zone's weekly board with no handler, so the result of the
        // call is not observed.
        WSLeague.PostToZonedLeaderboard(null, WSLeague.pWeeklyLeaderboard, 0, UserData.pInstance.Zone);

        Show();

        //Increment Google play Achievement if got Rank 1 in the league - Leaderboard Pro
        if (reward.rank == 1)
        {
            CGGooglePlayAchievementManager.Instance.IncrementAchievement(CGGooglePlayAchievementManager.Achievements.REACH_RANK_1, 1);
        }
    }
    #endregion

    #region PUBLIC_CALLBACK_METHODS

    /// <summary>
    /// Called on collect button clicked 
    /// </summary>
    public void OnCollectReward()
    {
        if (mRewards.rewardsType != "None")
        {
            // After the bag opens, one of two waits is set up: either for the bag screen to close,
            // or for the sale offer to be skipped or bought.
            UIBagController.ShowBagFor("Normal", mRewards.rewardsType, "league_results");

            if (!SaleBagManager.CanShow(mRewards.rewardsType))
            {
                UiRewardsBagScreen.OnOpenBagPanelClosed += HandleOnBagPanelClosed;
            }
            else
            {
                // Both offer handlers are attached together, and each one removes both, so only
                // the first to fire runs.
                SelneRa.SoccerHeroes.UI.Bag.Sale.UiSaleBagOffer.OnSkipOffer += OnSaleBagOfferUiHidden;
                SelneRa.SoccerHeroes.UI.Bag.Sale.UiSaleBagOffer.OnSuccesfullyPurchased += OnSageBagOfferPurchased;
            }
        }
    }

    private void OnHiding(GuiPanel panel)
    {
        // Detaches first, so this runs for this hide only. The progression popup follows only
        // after a promotion.
        OnDidHide -= OnHiding;
        if (mRewards.rewardsType != "None")
        {
            UiLeagueProgressionPopup.ShowPopUp();
        }
    }
    private void HandleOnBagPanelClosed(string inBag)
    {
        UiRewardsBagScreen.OnOpenBagPanelClosed -= HandleOnBagPanelClosed;
        Hide();
        OnDidHide += OnHiding;
    }

    private void OnSaleBagOfferUiHidden()
    {
        SelneRa.SoccerHeroes.UI.Bag.Sale.UiSaleBagOffer.OnSuccesfullyPurchased -= OnSageBagOfferPurchased;
        SelneRa.SoccerHeroes.UI.Bag.Sale.UiSaleBagOffer.OnSkipOffer -= OnSaleBagOfferUiHidden;

        // A skipped offer ends the flow as if the bag screen had closed.
        HandleOnBagPanelClosed(string.Empty);
    }

    private void OnSageBagOfferPurchased()
    {
        SelneRa.SoccerHeroes.UI.Bag.Sale.UiSaleBagOffer.OnSkipOffer -= OnSaleBagOfferUiHidden;
        SelneRa.SoccerHeroes.UI.Bag.Sale.UiSaleBagOffer.OnSuccesfullyPurchased -= OnSageBagOfferPurchased;

        // After a purchase, the flow waits for the bag screen to open, and then for it to close,
        // before hiding.
        UiRewardsBagScreen.OnOpenBagPanelShown += HandleOnBagPanelShown;
    }

    private void HandleOnBagPanelShown(string inBag)
    {
        UiRewardsBagScreen.OnOpenBagPanelShown -= HandleOnBagPanelShown;
        UiRewardsBagScreen.OnOpenBagPanelClosed += HandleOnBagPanelClosed;
    }

    /// <summary>
    /// Called on share button clicked 
    /// </summary>
    public void OnCollectAndShare()
    {
        // When logged in, the link is shared right away. Otherwise a login starts, and OnFBLogin
        // calls this method again if it succeeds.
        if (FacebookManager.pIsLoggedIn)
        {
            UiLoadingCursor.Show();
            string msg = Localization.Get("league_promotion_fb_shareshare");
            FacebookManager.ShareLink(Localization.Get("my_league"), msg);
        }
        else
        {
            UiLoadingCursor.Show();
            FacebookManager.Instance.Login(OnFBLogin);
        }
    }
    /// <summary>
    /// Callback in case we do not already have a login
    /// </summary>
    /// <param name="success">If success.</param>
    private void OnFBLogin(bool success)
    {
        FacebookManager.Instance.OnLogin -= OnFBLogin;
        UiLoadingCursor.Show(false);
        if (!success)
        {
            // On failure, an info popup with the connection error is shown and nothing is shared.
            Singleton<GuiManager>.Instance.popupPanel.ShowPanel(Localization.Get("fb_conn_failed")
                                                            , string.Empty
                                                            , null
                                                            , string.Empty
                                                            , null
                                                            , false
                                                            , false
                                                            , true
                                                            , null
                                                            , false
                                                            , Localization.Get("tournament_title_info")
                                                            );
        }
        else
        {
            OnCollectAndShare();
        }
    }

    /// <summary>
    /// Called on continue button clicked
    /// </summary>
    public void OnContinue()
    {
        Hide();
    }

    #endregion

    #region PRIVATE_METHODS

    public void ShowLastWeekResult()
    {

    }
    #endregion
}
